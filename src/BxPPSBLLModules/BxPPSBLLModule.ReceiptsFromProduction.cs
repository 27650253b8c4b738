/*
 * Works out serial and batch quantities for production bookings and outsourcing, and posts
 * main-product receipts from production with goods issues that offset secondary and incomplete
 * products. The two generator methods build a dictionary of tokens and run a named user query,
 * which maps serial or batch numbers to quantities. For each returned entry they add one row,
 * either to a PDC serial batch table when a booking is given or to an issue/receipt serial batch
 * request table when it is not. They then require the returned quantities to add up to the
 * quantity being booked. The in-house and outsourced receipt methods mark their lines and hand
 * them to ReceiptFromProductionMainProduct. The outsourced method and
 * CompensateStocksForPDCAndOutsourcedLines also build goods issue lines for secondary and
 * incomplete products, scaled from a main quantity.
 */
using System;
using System.Collections.Generic;
using BxLibCore;
using BxPPSDataSets;
using BxPPSDataSets.DataObjects.BxPPSDataObjectSet;
using BxDALInterfaces;
using BxPPSLocalization;

namespace BxPPSBLLModules
{
    public partial class BxPPSBLLModule: BxBLLModule
    {
        #region Serial Batches

        /// <summary>
        /// Fills serial/batch rows for a material from the user query. A non-null booking selects
        /// the PDC path, which reads matQty and writes to pdcSerialBatches. A null booking selects
        /// the outsourcing path, which reads outsourcingMaterialRow and writes to
        /// outsourcingSerialBatches. Each row takes one number from seq. Throws if the query's
        /// quantities do not add up to the material quantity.
        /// </summary>
        protected virtual void GenerateSerialBatchQuantitiesForMaterialFromUserQuery(
            BxIDALTransaction tx,
            BxPPSDataSet.PDCBookingRow booking,
            BxPPSDataSet.PDCMaterialQuantitiesRow matQty,
            BxPPSDataSet.ItemsRow item,
            BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatches,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable outsourcingSerialBatches,
            BxPPSDataSet.PurchaseOrderLineMaterialsRow outsourcingMaterialRow,
            decimal outsourcingMaterialQuantity,
            string issueForProductionLineReqCode,
            string stockTransferLineReqCode,
            BxISequenceService seq,
            string fromWarehouse)
        {
            // The booked quantity comes from the PDC material line when there is a booking,
            // otherwise from the caller's outsourcing quantity.
            decimal materialQuantity = booking is object ? matQty.UsedQuantity : outsourcingMaterialQuantity;
            // Without an outsourcing row, token [%7] is sent as an empty string.
            string purchaseOrderLineExtCode = outsourcingMaterialRow is object ? outsourcingMaterialRow.PurchaseOrderLineExtensionCode : "";

            // Token dictionary handed to UserQueryExecute_PDCSerialBatchQuantities; both branches
            // below fill the same keys [%1] to [%4] and [%9], so the query always receives a
            // complete set.
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (booking is object)
            {
                // Employee, operation, posting code as an integer, material and booking code all
                // come from the PDC booking and its material line.
                dict.Add("[%1]", BxCoreUtility.IntToString(booking.EmployeeID));
                dict.Add("[%2]", booking.ProductionOrderOperationID);
                dict.Add("[%3]", BxCoreUtility.IntToString(BxPPSDataSet.VVPDCPostingCode.ToInt(booking.PostingCode)));
                dict.Add("[%4]", matQty.MaterialCode);
                dict.Add("[%9]", booking.Code);
            }
            else
            {
                // Outsourcing has no booking, so the operation line ID is looked up through the
                // purchase order line extension code.
                string filter = BxCoreUtility.ClauseEQ(BxPPSDataSet.Me.PurchaseOrderLineExtension.CodeColumn, purchaseOrderLineExtCode);
                var rows = tx.QueryDataTable<BxPPSDataSet.PurchaseOrderLineExtensionDataTable>(filter);
                // A missing extension row stops processing; when several rows match, only the
                // first is used.
                if (rows is null || rows.Count == 0) { throw new Exception("No purchase order line extension found for filter: " + filter); }
                // Employee and posting code are sent as "0" and booking code as empty on the
                // outsourcing path.
                dict.Add("[%1]", "0");
                dict.Add("[%2]", rows[0].ProductionOrderOperationLineID);
                dict.Add("[%3]", "0");
                dict.Add("[%4]", outsourcingMaterialRow.MaterialCode);
                dict.Add("[%9]", "");
            }
            dict.Add("[%5]", BxCoreUtility.DecimalToString(materialQuantity));
            dict.Add("[%7]", purchaseOrderLineExtCode);
            // A null warehouse is turned into an empty string so [%10] always has a value.
            dict.Add("[%10]", !string.IsNullOrEmpty(fromWarehouse) ? fromWarehouse : "");
            // The result maps each serial or batch number (the key) to a decimal quantity; every
            // entry becomes one row below.
            var serialBatchQuantities = UserQueryExecute_PDCSerialBatchQuantities(tx, "bxtc_pdc_serial_batch_materials", "BxTCPDC", dict);
            var sum = 0.0M;
            foreach (string key in serialBatchQuantities.Keys)
            {
                decimal quantity = serialBatchQuantities[key];

                // Chooses the target table by whether a booking was passed; the same choice was
                // made when building the tokens.
                if (booking is object)
                {
                    // For PDC bookings
                    BxPPSDataSet.PDCSerialBatchRow pdcSerialBatchRow = pdcSerialBatches.NewPDCSerialBatchRow();
                    // Each row draws its own number from the sequence service for both Code and
                    // Name.
                    BxCoreUtility.SetCodeAndName(pdcSerialBatchRow, seq.GetNextNumber());
                    pdcSerialBatchRow.BookingCode = booking.Code;
                    // Material rows are never marked rejected; only the product generator sets
                    // IsRejected.
                    pdcSerialBatchRow.IsForMaterial = true;
                    pdcSerialBatchRow.IsRejected = false;
                    // Whether the row is a serial number or a batch follows the item's
                    // ManageSerialNumbersSBO flag.
                    pdcSerialBatchRow.IsSerialNumber = item.ManageSerialNumbersSBO;
                    pdcSerialBatchRow.ItemCode = matQty.MaterialCode;
                    pdcSerialBatchRow.Quantity = quantity;
                    pdcSerialBatchRow.SerialBatchNo = key;
                    pdcSerialBatchRow.ProductionOrderOperationID = booking.ProductionOrderOperationID;
                    pdcSerialBatchRow.WorkCenter = booking.WorkCenter;
                    pdcSerialBatches.AddPDCSerialBatchRow(pdcSerialBatchRow);
                }
                else
                {
                    // For outsourcing
                    var issueReceiptLineSerialBatchRequestRow = outsourcingSerialBatches.NewIssueReceiptLineSerialBatchRequestRow();
                    BxCoreUtility.SetCodeAndName(issueReceiptLineSerialBatchRequestRow, seq.GetNextNumber());
                    issueReceiptLineSerialBatchRequestRow.IsSerialNumberTrans = item.ManageSerialNumbersSBO;
                    issueReceiptLineSerialBatchRequestRow.ItemCodeTrans = outsourcingMaterialRow.MaterialCode;
                    issueReceiptLineSerialBatchRequestRow.QuantityTrans = quantity;
                    issueReceiptLineSerialBatchRequestRow.SerialBatchNoTrans = key;

                    // Material rows carry the issue-for-production and stock-transfer request line
                    // codes; product rows use the receipt and goods receipt codes instead.
                    issueReceiptLineSerialBatchRequestRow.IssueForProductionLineReqCodeTrans = issueForProductionLineReqCode;
                    issueReceiptLineSerialBatchRequestRow.StockTransferLineReqCodeTrans = stockTransferLineReqCode;
                    outsourcingSerialBatches.AddIssueReceiptLineSerialBatchRequestRow(issueReceiptLineSerialBatchRequestRow);
                }

                sum += quantity;
            }
            // Exact decimal comparison: for a quantity of 10 and a query result {B1: 6, B2: 3},
            // sum is 9 and this throws. An empty result gives sum 0, so it throws unless the
            // quantity is 0. Rows added inside the loop are not removed here.
            if (sum != materialQuantity)
                throw new Exception(L.SerialBatchQuantityFromUserQueryDoesntMatchMaterialQuantityFormat(item.ItemCodeSBO, sum, materialQuantity));
        }

        /// <summary>
        /// Product counterpart of the material generator. It adds a rejected flag [%6] and a
        /// product type [%8], and uses a different user query name. With a booking, it books the
        /// rejected or completed quantity of prodQty. Without one, it books outsourcingQuantity
        /// against outsourcingProductRow.
        /// </summary>
        protected virtual void GenerateSerialBatchQuantitiesForProductFromUserQuery(
            BxIDALTransaction tx,
            BxPPSDataSet.PDCBookingRow booking,
            BxPPSDataSet.PDCProductQuantitiesRow prodQty,
            BxPPSDataSet.ItemsRow item,
            bool isRejected,
            BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatches,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable outsourcingSerialBatches,
            BxPPSDataSet.PurchaseOrderLineProductsRow outsourcingProductRow,
            decimal outsourcingQuantity,
            string receiptFromProductionLineReqCode, string goodsReceiptLineReqCode,
            BxISequenceService seq)
        {
            // With a booking, isRejected picks RejectedQuantity or CompletedQuantity; without one,
            // the caller's outsourcing quantity is used whatever isRejected is.
            decimal prodQuantity = booking is object
                ? isRejected ? prodQty.RejectedQuantity : prodQty.CompletedQuantity
                : outsourcingQuantity;
            
            string purchaseOrderLineExtCode = outsourcingProductRow is object ? outsourcingProductRow.PurchaseOrderLineExtensionCode : "";
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (booking is object)
            {
                dict.Add("[%1]", BxCoreUtility.IntToString(booking.EmployeeID));
                dict.Add("[%2]", booking.ProductionOrderOperationID);
                dict.Add("[%3]", BxCoreUtility.IntToString(BxPPSDataSet.VVPDCPostingCode.ToInt(booking.PostingCode)));
                dict.Add("[%4]", prodQty.ProductCode);
                dict.Add("[%9]", booking.Code);
            }
            else
            {
                string filter = BxCoreUtility.ClauseEQ(BxPPSDataSet.Me.PurchaseOrderLineExtension.CodeColumn, purchaseOrderLineExtCode);
                var rows = tx.QueryDataTable<BxPPSDataSet.PurchaseOrderLineExtensionDataTable>(filter);
                if (rows is null || rows.Count == 0) { throw new Exception("No purchase order line extension found for filter: " + filter); }
                dict.Add("[%1]", "0");
                dict.Add("[%2]", rows[0].ProductionOrderOperationLineID);
                dict.Add("[%3]", "0");
                dict.Add("[%4]", outsourcingProductRow.ProductCode);
                dict.Add("[%9]", "");
            }
            
            dict.Add("[%5]", BxCoreUtility.DecimalToString(prodQuantity));
            // The rejected flag reaches the query as "1" or "0".
            dict.Add("[%6]", isRejected ? "1" : "0");
            dict.Add("[%7]", purchaseOrderLineExtCode);
            // Product queries never get a warehouse; [%10] is always empty here.
            dict.Add("[%10]", "");

            // Product type is 0 on the PDC path. On the outsourcing path it is 1 for main, 2 for
            // secondary, 3 for incomplete, and 0 for any other type.
            int productType = 0;
            if (outsourcingProductRow is object)
                switch (outsourcingProductRow.ProductType)
                {
                    case BxPPSDataSet.VVProductTypeEnum.MainProduct: productType = 1; break;
                    case BxPPSDataSet.VVProductTypeEnum.SecondaryProduct: productType = 2; break;
                    case BxPPSDataSet.VVProductTypeEnum.IncompleteProduct: productType = 3; break;
                    default: productType = 0; break;
                }
            dict.Add("[%8]", BxCoreUtility.IntToString(productType));


            var serialBatchQuantities = UserQueryExecute_PDCSerialBatchQuantities(tx, "bxtc_pdc_serial_batch_products", "BxTCPDC", dict);
            
            var sum = 0.0M;
            foreach (string key in serialBatchQuantities.Keys)
            {
                decimal quantity = serialBatchQuantities[key];

                if (booking is object)
                {
                    // For PDC bookings
                    BxPPSDataSet.PDCSerialBatchRow pdcSerialBatchRow = pdcSerialBatches.NewPDCSerialBatchRow();
                    BxCoreUtility.SetCodeAndName(pdcSerialBatchRow, seq.GetNextNumber());
                    pdcSerialBatchRow.BookingCode = booking.Code;
                    pdcSerialBatchRow.IsForMaterial = false;
                    // Unlike material rows, product rows take their rejected state from the
                    // caller.
                    pdcSerialBatchRow.IsRejected = isRejected;
                    pdcSerialBatchRow.IsSerialNumber = item.ManageSerialNumbersSBO;
                    pdcSerialBatchRow.ItemCode = prodQty.ProductCode;
                    pdcSerialBatchRow.Quantity = quantity;
                    pdcSerialBatchRow.SerialBatchNo = key;
                    pdcSerialBatchRow.ProductionOrderOperationID = booking.ProductionOrderOperationID;
                    pdcSerialBatchRow.WorkCenter = booking.WorkCenter;
                    pdcSerialBatches.AddPDCSerialBatchRow(pdcSerialBatchRow);
                }
                else
                {
                    // For outsourcing
                    var issueReceiptLineSerialBatchRequestRow = outsourcingSerialBatches.NewIssueReceiptLineSerialBatchRequestRow();
                    BxCoreUtility.SetCodeAndName(issueReceiptLineSerialBatchRequestRow, seq.GetNextNumber());
                    issueReceiptLineSerialBatchRequestRow.IsSerialNumberTrans = item.ManageSerialNumbersSBO;
                    issueReceiptLineSerialBatchRequestRow.ItemCodeTrans = outsourcingProductRow.ProductCode;
                    issueReceiptLineSerialBatchRequestRow.QuantityTrans = quantity;
                    issueReceiptLineSerialBatchRequestRow.SerialBatchNoTrans = key;

                    // These request line codes link the serial/batch rows to the
                    // receipt-from-production and goods receipt request lines.
                    issueReceiptLineSerialBatchRequestRow.ReceiveFromProductionLineReqCodeTrans = receiptFromProductionLineReqCode;
                    issueReceiptLineSerialBatchRequestRow.GoodsReceiptLineReqCodeTrans = goodsReceiptLineReqCode;
                    outsourcingSerialBatches.AddIssueReceiptLineSerialBatchRequestRow(issueReceiptLineSerialBatchRequestRow);
                }
                sum += quantity;
            }
            // Same exact-sum rule as for materials; for example, completed quantity 5 with query
            // result {S1: 1, S2: 1, S3: 1} gives sum 3 and throws.
            if (sum != prodQuantity)
                throw new Exception(L.SerialBatchQuantityFromUserQueryDoesntMatchProductQuantityFormat(prodQty is object ? prodQty.ProductCode : outsourcingProductRow.ProductCode, sum, prodQuantity));
        }

        #endregion

        #region Outsourcing

        /// <summary>
        /// Outsourcing entry point for materials; passing a null booking forces the outsourcing
        /// branch, where the null matQty and pdcSerialBatches are not read.
        /// </summary>
        protected virtual void GenerateSerialBatchQuantitiesForMaterialFromUserQuery_Outsourcing(
            BxIDALTransaction tx,
            BxPPSDataSet.ItemsRow item,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable outsourcingSerialBatches,
            BxPPSDataSet.PurchaseOrderLineMaterialsRow outsourcingMaterialRow,
            decimal outsourcingMaterialQuantity,
            string issueForProductionLineReqCode, string stockTransferLineReqCode,
            BxISequenceService seq,
            string fromWarehouse)
        {
            this.GenerateSerialBatchQuantitiesForMaterialFromUserQuery(
                tx,
                null, // booking
                null, // matQty
                item,
                null, // pdcSerialBatches
                outsourcingSerialBatches,
                outsourcingMaterialRow,
                outsourcingMaterialQuantity,
                issueForProductionLineReqCode, stockTransferLineReqCode,
                seq,
                fromWarehouse);
        }

        /// <summary>
        /// Outsourcing entry point for products; the null booking makes the generator use
        /// productQuantity and outsourcingProductRow, and write only to outsourcingSerialBatches.
        /// </summary>
        protected virtual void GenerateSerialBatchQuantitiesForProductFromUserQuery_Outsourcing(
            BxIDALTransaction tx,
            BxPPSDataSet.ItemsRow item,
            bool isRejected,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable outsourcingSerialBatches,
            BxPPSDataSet.PurchaseOrderLineProductsRow outsourcingProductRow,
            decimal productQuantity,
            string receiptFromProductionLineReqCode, string goodsReceiptLineReqCode,
            BxISequenceService seq)
        {
            this.GenerateSerialBatchQuantitiesForProductFromUserQuery(
                tx,
                null, // booking,
                null, // prodQty,
                item,
                isRejected,
                null, // pdcSerialBatches,
                outsourcingSerialBatches,
                outsourcingProductRow,
                productQuantity,
                receiptFromProductionLineReqCode, goodsReceiptLineReqCode,
                seq);
        }

        #endregion
        
        /// <summary>
        /// In-house receipt: every line is flagged as not from outsourcing before delegating, and
        /// no purchase order line extension code is passed.
        /// </summary>
        public virtual void ReceiptFromProductionMainProductInHouse(
            BxDBConnectionParams session,
            BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable lines,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            DateTime docDate, string ref2,
            string comments, string journalMemo,
            bool throwExceptionOnError,
            out string errorMessage
            )
        {

            foreach (var l in lines)
            {
                l.IsFromOutsourcingTrans = false;
            }

            ReceiptFromProductionMainProduct(
                session,
                lines,
                serialsBatches,
                null, // purchaseOrderLineExtCode
                docDate, ref2,
                comments, journalMemo,
                throwExceptionOnError,
                out errorMessage);
        }



        /// <summary>
        /// Issues stock for the secondary and incomplete product lines of one production order,
        /// with each quantity scaled from mainQuantity. Lines are found through PDC product
        /// quantities and through outsourcing purchase order line products. Queries and the goods
        /// issue run inside the same try block, so either both transactions commit or both roll
        /// back.
        /// </summary>
        public virtual void CompensateStocksForPDCAndOutsourcedLines(
            BxDBConnectionParams session,
            int documentNumber,
            decimal mainQuantity,
            out string errorMessage
            )
        {
            // Stays null when nothing is issued; otherwise it carries whatever GoodsIssue reports.
            errorMessage = null;

            // Outsourcing product quantities
            // Go through each subordered production order line where the Warehouse is filled out
            // And compensate the main quantity
            BxPPSDataSet.GoodsIssueLineRequestDataTable gilrqt = BxPPSDataSet.Me.NewGoodsIssueLineRequestDataTable();

            // A read-only ADO.NET transaction serves the queries and a DI transaction posts the
            // goods issue; both are committed only after all steps succeed.
            using (var tx = StartADONETReadOnlyTransaction(DAL, session))
            {
                using (var stx = StartSBODITransaction(DAL, session, false))
                {
                    try
                    {
                        // Operations are selected by the production order document number passed
                        // in.
                        var prodOrderOps = DAL.ProdOrderOperationsQuery(tx, BxPPSDataSet.Me.ProductionOrderOperation.ProductionOrderDocNumColumn.ClauseEQ(documentNumber));

                        // Distinct operation codes, used to restrict purchase order line products
                        // to this production order.
                        var prodOrderOpCodes = new List<string>();
                        foreach (var poo in prodOrderOps)
                            if (!prodOrderOpCodes.Contains(poo.Code))
                                prodOrderOpCodes.Add(poo.Code);

                        // The OR is wrapped in parentheses so the AND added next applies to both
                        // product types.
                        string filterPOLP = "(" + BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductTypeColumn.ClauseEQ(BxPPSDataSet.VVProductType.ToInt(BxPPSDataSet.VVProductTypeEnum.SecondaryProduct))
                                    + " OR " + BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductTypeColumn.ClauseEQ(BxPPSDataSet.VVProductType.ToInt(BxPPSDataSet.VVProductTypeEnum.IncompleteProduct)) + ")";
                        // With no operations, "1 = 0" makes the query return no rows instead of
                        // building an IN clause from an empty list.
                        if (prodOrderOpCodes.Count > 0)
                            filterPOLP += " AND " + BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductionOrderOperationIDColumn.ClauseIN(prodOrderOpCodes);
                        else
                            filterPOLP += " AND 1 = 0";

                        var polps = DAL.PurchaseOrderLineProductsQuery(tx, filterPOLP);
                        var pdcProductQuantities = DAL.PDCProductQuantitiesQueryForProdOrderDocNum(tx, documentNumber);

                        // Keyed by production order product line ID, so each line is queried once
                        // even when it appears in both PDC quantities and purchase order line
                        // products; PDC rows are taken first.
                        BxDictionary<string, BxPPSDataSets.DataObjects.BxPPSDataObjectSet.ProductionOrders_LinesObjectRow> prodOrderLinesByProductLineID = new BxDictionary<string, ProductionOrders_LinesObjectRow>();
                        foreach (BxPPSDataSet.PDCProductQuantitiesRow r in pdcProductQuantities.Rows)
                            if ((r.ProductType == BxPPSDataSet.VVProductTypeEnum.SecondaryProduct || r.ProductType == BxPPSDataSet.VVProductTypeEnum.IncompleteProduct) &&
                                !prodOrderLinesByProductLineID.ContainsKey(r.ProductionOrderProductLineID))
                            {
                                // One production order line is fetched per distinct product line
                                // ID.
                                var pol = DAL.ProdOrderLineQuery(tx, BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn.ClauseEQ(r.ProductionOrderProductLineID));
                                prodOrderLinesByProductLineID.Add(r.ProductionOrderProductLineID, pol);
                            }
                        // Adds lines that appear only on outsourcing purchase orders, skipping
                        // those already found through PDC quantities.
                        foreach (BxPPSDataSet.PurchaseOrderLineProductsRow r in polps.Rows)
                            if ((r.ProductType == BxPPSDataSet.VVProductTypeEnum.SecondaryProduct || r.ProductType == BxPPSDataSet.VVProductTypeEnum.IncompleteProduct) &&
                                !prodOrderLinesByProductLineID.ContainsKey(r.ProductionOrderProductLineID))
                            {
                                var pol = DAL.ProdOrderLineQuery(tx, BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn.ClauseEQ(r.ProductionOrderProductLineID));
                                prodOrderLinesByProductLineID.Add(r.ProductionOrderProductLineID, pol);
                            }

                        // Create Goods Issue documents for all the secondary and incomplete products.
                        int linepos = 0;
                        foreach (var productLineID in prodOrderLinesByProductLineID.Keys)
                        {
                            var pol = prodOrderLinesByProductLineID[productLineID];
                            // The base quantity is negated: with mainQuantity 5 and
                            // BaseQuantitySBO -2 the issue quantity is 10; with BaseQuantitySBO 2
                            // it would be -10.
                            var qty = mainQuantity * (-pol.BaseQuantitySBO);

                            BxPPSDataSet.GoodsIssueLineRequestRow gilr = gilrqt.NewGoodsIssueLineRequestRow();

                            gilr.ItemCodeTrans = pol.ItemNoSBO;
                            gilr.QuantityTrans = qty;
                            gilr.WarehouseTrans = pol.WarehouseSBO;

                            // Code and Name are both the running position "0", "1", ..., giving
                            // each line in this table a different key.
                            gilr.Code = gilr.Name = linepos.ToString();
                            linepos++;

                            gilrqt.AddGoodsIssueLineRequestRow(gilr);
                        }

                        string comments = L.ReceiptFromProductionStockAdjustmentForProductionOrderOperationFormat(documentNumber);
                        // The goods issue is posted only when at least one line was built; the
                        // document number goes in as the reference text.
                        if (gilrqt.Count > 0)
                        {
                            DAL.GoodsIssue(stx, gilrqt, null, stx.DBConnectionParams.GetDateTimeNow(), documentNumber.ToString(),
                                BXPREFIX_ReceiptFromProductionGoodsIssueAdjust + comments, null, false, out errorMessage, GetDocumentNumberingSeries_GoodsIssue(stx));
                        }

                        // The read-only transaction commits first, then the DI transaction holding
                        // the goods issue.
                        tx.Commit();
                        stx.Commit();
                    }
                    catch (Exception e)
                    {
                        // Each transaction is rolled back only if still open, and the exception is
                        // rethrown with its message and the original as inner exception.
                        if (tx.InTransaction)
                            tx.Rollback();
                        if (stx.InTransaction)
                            stx.Rollback();
                        throw new Exception(e.Message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Outsourced receipt in three steps. First, goods issue lines for secondary and incomplete
        /// products are computed in a read-only transaction. Next, the receipt is posted through
        /// ReceiptFromProductionMainProduct. Last, the goods issue is posted in its own DI
        /// transaction, and its error text is merged into errorMessage.
        /// </summary>
        public virtual void ReceiptFromProductionMainProductOutsourced(
            BxDBConnectionParams session,
            BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable lines,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            string purchaseOrderLineExtCode,
            DateTime docDate, string ref2,
            string comments, string journalMemo,
            bool throwExceptionOnError,
            out string errorMessage
            )
        {
            // More than one line is rejected up front because the adjustment below refers to
            // lines[0] only.
            if (lines.Count > 1)
                throw new Exception("Only one main product can be processed at once.");

            // The main product quantity should be compensated from the outsourcing production order.
            // The main product receipt incrases the main product stock
            // Outsourcing products are the exact opposite of Products Consumed.
            // If the given ProductionOrderOperation has 3 Secondary Products, 2 Incomplete Products,
            // and the main product quantity is X,
            // Then 'Products Consumed' becomes:
            //      -         X for the given operation on the Production Order (compensating the Main Product quantity)
            //      -OBM      X for each Incomplete Products on the Outsourcing Order
            //      -OBM      X for each Secondary Products on the Outsourcing Order
            BxPPSDataSet.GoodsIssueLineRequestDataTable gilrqt = BxPPSDataSet.Me.NewGoodsIssueLineRequestDataTable();

            foreach (var line in lines)
            {
                // Marks the line as outsourcing before it reaches
                // ReceiptFromProductionMainProduct.
                line.IsFromOutsourcingTrans = true;

                // A DAL module is obtained for this session and disposed when the lookups for this
                // line are done.
                using (var dalmodule = BxPPS_DAL.BxPPS_DALModulesManager.Get(session).GetDALModule())
                {
                    using (var tx = StartADONETReadOnlyTransaction(dalmodule, session))
                    {
                        try
                        {
                            // Same lookup as in CompensateStocksForPDCAndOutsourcedLines, but
                            // driven by the line's production order value and run through the
                            // local DAL module.
                            var prodOrderOps = dalmodule.ProdOrderOperationsQuery(tx, BxPPSDataSet.Me.ProductionOrderOperation.ProductionOrderDocEntryColumn.ClauseEQ(line.ProductionOrderDocNumTrans));

                            var prodOrderOpCodes = new List<string>();
                            foreach (var poo in prodOrderOps)
                                if (!prodOrderOpCodes.Contains(poo.Code))
                                    prodOrderOpCodes.Add(poo.Code);

                            string filterPOLP = "(" + BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductTypeColumn.ClauseEQ(BxPPSDataSet.VVProductType.ToInt(BxPPSDataSet.VVProductTypeEnum.SecondaryProduct))
                                        + " OR " + BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductTypeColumn.ClauseEQ(BxPPSDataSet.VVProductType.ToInt(BxPPSDataSet.VVProductTypeEnum.IncompleteProduct)) + ")";
                            if (prodOrderOpCodes.Count > 0)
                                filterPOLP += " AND " + BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductionOrderOperationIDColumn.ClauseIN(prodOrderOpCodes);
                            else
                                filterPOLP += " AND 1 = 0";

                            var polps = dalmodule.PurchaseOrderLineProductsQuery(tx, filterPOLP);
                            // PDC product quantities are fetched by document entry, using the
                            // line's production order value.
                            var pdcProductQuantities = dalmodule.PDCProductQuantitiesQueryForProdOrderDocEntry(tx, line.ProductionOrderDocNumTrans);

                            BxDictionary<string, BxPPSDataSets.DataObjects.BxPPSDataObjectSet.ProductionOrders_LinesObjectRow> prodOrderLinesByProductLineID = new BxDictionary<string, ProductionOrders_LinesObjectRow>();
                            foreach (BxPPSDataSet.PDCProductQuantitiesRow r in pdcProductQuantities.Rows)
                                if ((r.ProductType == BxPPSDataSet.VVProductTypeEnum.SecondaryProduct || r.ProductType == BxPPSDataSet.VVProductTypeEnum.IncompleteProduct) &&
                                    !prodOrderLinesByProductLineID.ContainsKey(r.ProductionOrderProductLineID))
                                {
                                    var pol = dalmodule.ProdOrderLineQuery(tx, BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn.ClauseEQ(r.ProductionOrderProductLineID));
                                    prodOrderLinesByProductLineID.Add(r.ProductionOrderProductLineID, pol);
                                }
                            foreach (BxPPSDataSet.PurchaseOrderLineProductsRow r in polps.Rows)
                                if ((r.ProductType == BxPPSDataSet.VVProductTypeEnum.SecondaryProduct || r.ProductType == BxPPSDataSet.VVProductTypeEnum.IncompleteProduct) &&
                                    !prodOrderLinesByProductLineID.ContainsKey(r.ProductionOrderProductLineID))
                                {
                                    var pol = dalmodule.ProdOrderLineQuery(tx, BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn.ClauseEQ(r.ProductionOrderProductLineID));
                                    prodOrderLinesByProductLineID.Add(r.ProductionOrderProductLineID, pol);
                                }

                            // Create Goods Issue documents for all the secondary and incomplete products.
                            int linepos = 0;
                            foreach (var productLineID in prodOrderLinesByProductLineID.Keys)
                            {
                                var pol = prodOrderLinesByProductLineID[productLineID];
                                // Scaled by the line's own quantity: QuantityTrans 4 with
                                // BaseQuantitySBO -0.5 gives an issue quantity of 2.
                                var qty = line.QuantityTrans * (-pol.BaseQuantitySBO);

                                BxPPSDataSet.GoodsIssueLineRequestRow gilr = gilrqt.NewGoodsIssueLineRequestRow();

                                gilr.ItemCodeTrans = pol.ItemNoSBO;
                                gilr.QuantityTrans = qty;
                                gilr.WarehouseTrans = pol.WarehouseSBO;

                                gilr.Code = gilr.Name = linepos.ToString();
                                linepos++;

                                gilrqt.AddGoodsIssueLineRequestRow(gilr);
                            }

                            // Only reads happened, so committing ends the read-only transaction;
                            // the built lines stay in gilrqt for the final step.
                            tx.Commit();
                        }
                        catch (Exception e)
                        {
                            if (tx.InTransaction)
                                tx.Rollback();
                            throw new Exception(e.Message, e);
                        }
                    }
                }
            }

            // The receipt is posted before any goods issue; if it throws, no adjustment is made.
            ReceiptFromProductionMainProduct(
                session,
                lines,
                serialsBatches,
                purchaseOrderLineExtCode,
                docDate, ref2,
                comments, journalMemo,
                throwExceptionOnError,
                out errorMessage);

            // Separate DI transaction for the adjustment, so a failure here cannot roll back the
            // receipt already posted.
            using (var tx = StartSBODITransaction(DAL, session, false))
            {
                try
                {
                    // The comment text and the goods issue reference both use the first line's
                    // production order value.
                    string adjustmentComments = L.OutsourcingStockAdjustmentForProductionOrderOperationFormat(lines[0].ProductionOrderDocNumTrans);
                    if (gilrqt.Count > 0)
                    {
                        string errorMessageGoodsIssue;
                        // Unlike the in-house compensation, this call passes the serial/batch
                        // table and true as its flag argument.
                        DAL.GoodsIssue(tx, gilrqt, serialsBatches, tx.DBConnectionParams.GetDateTimeNow(), lines[0].ProductionOrderDocNumTrans.ToString(),
                            BXPREFIX_OutsourcingGoodsIssueAdjust + adjustmentComments, null, true, out errorMessageGoodsIssue, GetDocumentNumberingSeries_GoodsIssue(tx));
                        // Merges messages: receipt error "A" and goods issue error "B" become "A"
                        // + CRLF + "B"; with no receipt error the goods issue message replaces
                        // errorMessage.
                        if (!BxCoreUtility.IsEmpty(errorMessage))
                        {
                            if (!BxCoreUtility.IsEmpty(errorMessageGoodsIssue))
                                errorMessage += "\r\n" + errorMessageGoodsIssue;
                        }
                        else
                        {
                            errorMessage = errorMessageGoodsIssue;
                        }
                    }
                    // Commits the goods issue; on failure the transaction is rolled back if still
                    // open and the exception rewrapped with its message.
                    tx.Commit();
                }
                catch (Exception e)
                {
                    if (tx.InTransaction)
                        tx.Rollback();
                    throw new Exception(e.Message, e);
                }
            }
        }
    }
}
