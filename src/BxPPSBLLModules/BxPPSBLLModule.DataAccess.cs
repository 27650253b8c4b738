/*
 * Gives the BLL module its data access: configuration values, items and prices, user queries,
 * production order lines and PDC bookings. Public methods taking a session run in
 * ReadInOwnTransaction, which opens a DAL module and a read-only ADO.NET transaction for that one
 * read. Inner methods use the caller's DAL module and transaction, so a caller can do several
 * reads and writes inside one transaction. Bookings and their child rows are stored with codes
 * from the session's sequence service. ReceiptFromProductionMainProduct is the one place here that
 * does lookups in a read-only ADO.NET transaction while it posts in a DI transaction, and it
 * commits the DI transaction first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using BxDALInterfaces;
using BxLibCore;
using BxPPS_BLL;
using BxPPS_DAL;
using BxPPSDALModules;
using BxPPSDataSets;
using BxPPSDataSets.DataObjects.BxPPSDataObjectSet;
using BxPPSLocalization;
using Npgsql;

namespace BxPPSBLLModules
{
    public delegate void FreeAllocationForOperationDelegate(ProductionOrderOperationObjectRow prodOrderOperation);

    /// <summary>
    /// Marks the members that the PDC importer calls.
    /// </summary>
    public class InterfaceForPDCImporterAttribute : Attribute
    {
    }

    public partial class BxPPSBLLModule : BxBLLModule
    {
        #region Construction

        /// <summary>
        /// Keeps the session and a DAL module for it; the session-based methods below still open
        /// DAL modules of their own for each read.
        /// </summary>
        public BxPPSBLLModule(BxDBConnectionParams session)
        {
            m_DBConnectionParams = session;
            m_DAL = BxPPS_DALModulesManager.Get(session).GetDALModule();
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Gives "" both when no row has the code and when its value is null, never null.
        /// </summary>
        protected string GetBXConfigValue(BxIDALTransaction tx, string configCode)
        {
            BxPPSDataSet.BXConfigRow row = FirstOrNull(tx.QueryDataTable<BxPPSDataSet.BXConfigDataTable>(
                BxPPSDataSet.Me.BXConfig.CodeColumn.ClauseEQ(configCode)));
            return row != null && row.Value != null ? row.Value : "";
        }

        /// <summary>
        /// Inserts the configuration row when it is missing; if the code matches more than one row,
        /// only the first gets the value.
        /// </summary>
        protected void SetBXConfigValue(BxIDALTransaction tx, string configCode, string value)
        {
            BxPPSDataSet.BXConfigDataTable table = tx.QueryDataTable<BxPPSDataSet.BXConfigDataTable>(
                BxPPSDataSet.Me.BXConfig.CodeColumn.ClauseEQ(configCode));
            if (table.Count == 0)
            {
                BxPPSDataSet.BXConfigRow row = table.NewBXConfigRow();
                row.Code = configCode;
                table.AddBXConfigRow(row);
            }
            // Row 0 is either the stored row or the one just added.
            table[0].Value = value;
            tx.UpdateUserTable(table);
        }

        /// <summary>
        /// Each document kind has its own configuration code; GetDocumentNumberingSeries turns a
        /// missing or empty value into series 0.
        /// </summary>
        protected int GetDocumentNumberingSeries_IssueForProduction(BxISBODITransaction tx)
        {
            return GetDocumentNumberingSeries(tx, "BXSERIES_IFP");
        }

        protected int GetDocumentNumberingSeries_GoodsIssue(BxISBODITransaction tx)
        {
            return GetDocumentNumberingSeries(tx, "BXSERIES_GI");
        }

        protected int GetDocumentNumberingSeries_ReceiptFromProduction(BxISBODITransaction tx)
        {
            return GetDocumentNumberingSeries(tx, "BXSERIES_RFP");
        }

        private int GetDocumentNumberingSeries(BxIDALTransaction tx, string configCode)
        {
            string value = GetBXConfigValue(tx, configCode);
            // Empty text, including a missing row, gives 0; any other value is parsed as an
            // integer.
            return value.IsEmpty() ? 0 : value.IntParse();
        }

        /// <summary>
        /// Every call takes the next number from the session's sequence service.
        /// </summary>
        public virtual int GetNextSequenceNumber(BxDBConnectionParams session)
        {
            return BxPPS_BLLModulesManager.Get(session).GetSequenceService().GetNextNumber();
        }

        #endregion

        #region Items and Prices

        /// <summary>
        /// When several items share the code, the first row read is returned; null only when
        /// throwIfNotFound is false.
        /// </summary>
        public virtual BxPPSDataSet.ItemsRow ItemsGetByItemCode_InTX(BxIDALTransaction tx, string itemCode, bool throwIfNotFound)
        {
            BxPPSDataSet.ItemsRow item = FirstOrNull(tx.QueryDataTable<BxPPSDataSet.ItemsDataTable>(
                BxPPSDataSet.Me.Items.ItemCodeSBOColumn.ClauseEQ(itemCode)));
            if (item == null && throwIfNotFound) throw new Exception("No item found for item code " + itemCode);
            return item;
        }

        public virtual BxPPSDataSet.ItemsDataTable ItemsQueryByItemCodes_InTX(BxIDALTransaction tx, List<string> itemCodes)
        {
            // An empty IN list is no valid SQL, so no codes give an empty table without a query.
            if (itemCodes.Count == 0) return new BxPPSDataSet.ItemsDataTable();
            return tx.QueryDataTable<BxPPSDataSet.ItemsDataTable>(BxPPSDataSet.Me.Items.ItemCodeSBOColumn.ClauseIN(itemCodes));
        }

        /// <summary>
        /// Returns null when no price list has that name.
        /// </summary>
        public virtual BxPPSDataSet.PriceListRow PriceListGetByName(BxDBConnectionParams session, string priceListName)
        {
            return ReadInOwnTransaction(session, (dal, tx) => FirstOrNull(tx.QueryDataTable<BxPPSDataSet.PriceListDataTable>(
                BxPPSDataSet.Me.PriceList.PriceListNameSBOColumn.ClauseEQ(priceListName))));
        }

        /// <summary>
        /// The item's price and currency in the price list; 0 and "" when the list has no price for it.
        /// </summary>
        public virtual void ItemGetPriceAndCurrencyForPriceList(BxDBConnectionParams session, string itemCode, int priceListNo,
            out decimal price, out string currency)
        {
            BxPPSDataSet.ItemPricesRow row = ReadInOwnTransaction(session, (dal, tx) => FirstOrNull(tx.QueryDataTable<BxPPSDataSet.ItemPricesDataTable>(
                BxPPSDataSet.Me.ItemPrices.ItemCodeSBOColumn.ClauseEQ(itemCode) + " AND " +
                BxPPSDataSet.Me.ItemPrices.PriceListNoSBOColumn.ClauseEQ(priceListNo))));
            // No price row gives price 0 and currency ""; a row without a currency also gives "".
            price = row != null ? row.PriceSBO : 0.0M;
            currency = row != null && row.CurrencySBO != null ? row.CurrencySBO : "";
        }

        #endregion

        #region User Queries

        /// <summary>
        /// Field 0 of each row is the serial or batch number, field 1 its quantity. An undefined query
        /// gives an empty result.
        /// </summary>
        protected virtual Dictionary<string, decimal> UserQueryExecute_PDCSerialBatchQuantities(BxIDALTransaction tx,
            string queryName, string queryCategory, Dictionary<string, string> parameters)
        {
            // Values are converted with the invariant culture. A serial or batch number that
            // appears twice makes Dictionary.Add throw, and a NULL quantity fails the decimal
            // conversion.
            Dictionary<string, decimal> result = new Dictionary<string, decimal>();
            foreach (object[] row in UserQueryExecute(tx, queryName, queryCategory, parameters))
                result.Add(Convert.ToString(row[0], CultureInfo.InvariantCulture), Convert.ToDecimal(row[1], CultureInfo.InvariantCulture));
            return result;
        }

        protected virtual string UserQueryExecute_PDCBookingValidateBefore(BxIADONETTransaction atx, BxPPSDataSet.PDCBookingRow booking)
        {
            // The before-check runs in the ADO.NET transaction and the after-check in the DI
            // transaction; both take the same four placeholders.
            return UserQueryExecuteForPDCBooking(atx, "bxtc_pdc_validate_before", booking);
        }

        protected virtual string UserQueryExecute_PDCBookingValidateAfter(BxISBODITransaction stx, BxPPSDataSet.PDCBookingRow booking)
        {
            return UserQueryExecuteForPDCBooking(stx, "bxtc_pdc_validate_after", booking);
        }

        /// <summary>
        /// True when the query's first value is true, a non-zero number, "Y" or "true"; an undefined
        /// query releases nothing.
        /// </summary>
        protected virtual bool UserQueryExecute_PDCAutoReleaseOperationAllocations(BxDBConnectionParams session, BxPPSDataSet.PDCBookingRow booking)
        {
            // Runs in a read-only transaction of its own, apart from any transaction the caller
            // holds.
            string value = ReadInOwnTransaction(session, (dal, tx) =>
                UserQueryExecuteForPDCBooking(tx, "bxtc_pdc_auto_release_allocations", booking));
            decimal number;
            // Worked cases: "Y", "TRUE" or "1.5" give true; "0", "N", "y" (the "Y" test is
            // case-sensitive) or a missing query or row give false.
            return value != null && (value == "Y" || value.Equals("true", StringComparison.OrdinalIgnoreCase)
                || decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number != 0.0M);
        }

        /// <summary>
        /// Runs a PDC booking query of category "BxTCPDC" and gives its first value as text, or null
        /// when there is no row.
        /// </summary>
        private string UserQueryExecuteForPDCBooking(BxIDALTransaction tx, string queryName, BxPPSDataSet.PDCBookingRow booking)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Placeholders [%1], [%2], [%3] and [%9] take the employee ID, the operation ID, the
            // posting code as a number and the booking code.
            parameters.Add("[%1]", BxCoreUtility.IntToString(booking.EmployeeID));
            parameters.Add("[%2]", booking.ProductionOrderOperationID);
            parameters.Add("[%3]", BxCoreUtility.IntToString(BxPPSDataSet.VVPDCPostingCode.ToInt(booking.PostingCode)));
            parameters.Add("[%9]", booking.Code);

            List<object[]> rows = UserQueryExecute(tx, queryName, "BxTCPDC", parameters);
            // Only the first column of the first row is used; no row or a NULL there gives null.
            return rows.Count == 0 || rows[0][0] == DBNull.Value ? null : Convert.ToString(rows[0][0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Looks the query up by name and category, puts each parameter's quoted literal in place of
        /// its placeholder (longest first, so [%10] is not read as [%1]) and runs it in tx. An
        /// undefined query gives no rows.
        /// </summary>
        private List<object[]> UserQueryExecute(BxIDALTransaction tx, string queryName, string queryCategory, Dictionary<string, string> parameters)
        {
            List<object[]> rows = new List<object[]>();
            BxPPSDataSet.UserQueryRow query = FirstOrNull(tx.QueryDataTable<BxPPSDataSet.UserQueryDataTable>(
                BxPPSDataSet.Me.UserQuery.NameColumn.ClauseEQ(queryName) + " AND " + BxPPSDataSet.Me.UserQuery.CategoryColumn.ClauseEQ(queryCategory)));
            // An undefined query sends no SQL and gives an empty list.
            if (query == null) return rows;

            string sql = query.QueryText;
            // A null parameter value is put in as a quoted empty literal. The replacement is plain
            // text, so the placeholder must appear in the query text exactly as written.
            foreach (string key in parameters.Keys.OrderByDescending(k => k.Length))
                sql = sql.Replace(key, BxCoreUtility.QuoteLiteral(parameters[key] ?? ""));

            using (BxIRecordset records = tx.GetRecordset(sql))
            {
                for (; !records.EoF; records.MoveNext())
                {
                    object[] values = new object[records.FieldCount];
                    // Values are copied column by column into an array per row, so the rows
                    // outlive the recordset.
                    for (int i = 0; i < values.Length; i++) values[i] = records.GetFieldValue(i);
                    rows.Add(values);
                }
            }
            return rows;
        }

        #endregion

        #region Serial Batches (PDC)

        protected virtual void GenerateSerialBatchQuantitiesForMaterialFromUserQuery_PDC(
            BxIDALTransaction tx,
            BxPPSDataSet.PDCBookingRow booking,
            BxPPSDataSet.PDCMaterialQuantitiesRow matQty,
            BxPPSDataSet.ItemsRow item,
            BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatches,
            BxISequenceService seq)
        {
            // A booking selects the PDC branch; the outsourcing arguments are then never read.
            GenerateSerialBatchQuantitiesForMaterialFromUserQuery(tx, booking, matQty, item, pdcSerialBatches,
                null, null, 0.0M, null, null, seq, null);
        }

        protected virtual void GenerateSerialBatchQuantitiesForProductFromUserQuery_PDC(
            BxIDALTransaction tx,
            BxPPSDataSet.PDCBookingRow booking,
            BxPPSDataSet.PDCProductQuantitiesRow prodQty,
            BxPPSDataSet.ItemsRow item,
            bool isRejected,
            BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatches,
            BxISequenceService seq)
        {
            // As for materials, the null and zero arguments are the outsourcing ones, not read
            // when a booking is passed.
            GenerateSerialBatchQuantitiesForProductFromUserQuery(tx, booking, prodQty, item, isRejected, pdcSerialBatches,
                null, null, 0.0M, null, null, seq);
        }

        #endregion

        #region Receipt from Production

        /// <summary>
        /// Posts one receipt from production for the lines. With a purchase order line extension code
        /// the receipt carries the purchase order number, and lines without serial/batch rows of a
        /// managed main product get them from the user query.
        /// </summary>
        public virtual void ReceiptFromProductionMainProduct(BxDBConnectionParams session,
            BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable lines,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            string purchaseOrderLineExtCode,
            DateTime docDate, string ref2,
            string comments, string journalMemo,
            bool throwExceptionOnError,
            out string errorMessage)
        {
            // Null until the DAL posting sets it through the ref parameter.
            errorMessage = null;
            // A missing table becomes an empty one, so the Any check and the DAL call can always
            // read it; generated rows are added to the table the caller passed in.
            if (serialsBatches == null) serialsBatches = BxPPSDataSet.Me.NewIssueReceiptLineSerialBatchRequestDataTable();

            // Lookups go through the read-only ADO.NET transaction and the posting through the DI
            // transaction; all three objects are disposed, and anything still open is rolled back,
            // whatever the outcome.
            using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
            using (BxIADONETTransaction atx_read = StartADONETReadOnlyTransaction(dal, session))
            using (BxISBODITransaction tx = StartSBODITransaction(dal, session, false))
            {
                try
                {
                    // NULL_Int stays as the purchase order number when no purchase order line
                    // extension code is given.
                    int puODocNum = BxCoreUtility.NULL_Int;
                    if (!purchaseOrderLineExtCode.IsEmpty())
                    {
                        string filter = BxPPSDataSet.Me.PurchaseOrderLineExtension.CodeColumn.ClauseEQ(purchaseOrderLineExtCode);
                        BxPPSDataSet.PurchaseOrderLineExtensionRow puOLineExt = dal.PurchaseOrderLineExtensionQuery(atx_read, filter, null);
                        // A code that matches no extension row throws; the catch below wraps it.
                        if (puOLineExt == null) throw new Exception(L.NoPurchaseOrderLineExtensionFoundForFilterFormat(filter));
                        puODocNum = puOLineExt.PurchaseOrderDocNum;

                        BxPPSDataSet.PurchaseOrderLineProductsDataTable mainProducts = dal.PurchaseOrderLineProductsQuery(atx_read,
                            BxPPSDataSet.Me.PurchaseOrderLineProducts.PurchaseOrderLineExtensionCodeColumn.ClauseEQ(purchaseOrderLineExtCode) + " AND " +
                            BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductTypeColumn.ClauseEQ(BxPPSDataSet.VVProductType.ToInt(BxPPSDataSet.VVProductTypeEnum.MainProduct)));
                        // Only the first main product row is looked at; with none there is nothing
                        // to generate, and an item code that is not found throws.
                        BxPPSDataSet.ItemsRow item = mainProducts.Count > 0 ? ItemsGetByItemCode_InTX(atx_read, mainProducts[0].ProductCode, true) : null;

                        // Serial or batch rows are generated only for items managed by serial or
                        // batch numbers.
                        if (item != null && (item.ManageBatchNumbersSBO || item.ManageSerialNumbersSBO))
                        {
                            BxISequenceService seq = BxPPS_BLLModulesManager.Get(session).GetSequenceService();
                            foreach (BxPPSDataSet.ReceiptFromProductionMainProductLineRequestRow line in lines)
                            {
                                // Rows the caller supplied for a line are used as given.
                                if (!serialsBatches.Any(r => r.ReceiveFromProductionLineReqCodeTrans == line.Code))
                                    GenerateSerialBatchQuantitiesForProductFromUserQuery_Outsourcing(atx_read, item, line.RejectedTrans,
                                        serialsBatches, mainProducts[0], line.QuantityTrans, line.Code, null, seq);
                            }
                        }
                    }

                    // The numbering series comes from configuration through the DI transaction and
                    // is 0 when BXSERIES_RFP is not set.
                    dal.ReceiptFromProductionMainProduct(tx, lines, serialsBatches, puODocNum, docDate, ref2, comments, journalMemo,
                        throwExceptionOnError, ref errorMessage, docDate, GetDocumentNumberingSeries_ReceiptFromProduction(tx));

                    // The DI transaction is committed before the read-only one; if the second
                    // commit throws, the posted documents stay, because InTransaction is then
                    // false and the catch does not roll them back.
                    tx.Commit();
                    atx_read.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back only transactions still open, so nothing already committed is
                    // touched.
                    if (tx.InTransaction) tx.Rollback();
                    if (atx_read.InTransaction) atx_read.Rollback();
                    // The original exception is kept as the inner exception.
                    throw new Exception("Error in ReceiptFromProductionMainProduct", ex);
                }
            }
        }

        #endregion

        #region Production Orders

        public virtual ProductionOrdersObjectList ProdOrdersQueryByDocEntriesInTransaction(List<int> docEntries, BxPPSDALModule dal, BxIADONETTransaction tx)
        {
            ProductionOrdersObjectList prodOrders = new ProductionOrdersObjectList();
            // The IN clause takes the entries as text; an empty list skips the query and gives an
            // empty list.
            if (docEntries.Count > 0)
                prodOrders.AddRange(tx.QueryDataTable<BxPPSDataSet.ProductionOrdersDataTable>(BxPPSDataSet.Me.ProductionOrders.AbsoluteEntrySBOColumn.ClauseIN(
                    docEntries.ConvertAll(BxCoreUtility.IntToString))).Rows.Cast<ProductionOrdersObjectRow>());
            return prodOrders;
        }

        public virtual ProductionOrders_LinesObjectList ProdOrderLinesQueryByBxIDsInner(BxPPSDALModule dal, BxIADONETTransaction tx, List<string> bxIDs)
        {
            // An empty BxID list returns before any SQL, since an empty IN list is no valid SQL.
            if (bxIDs.Count == 0) return new ProductionOrders_LinesObjectList();
            return ProdOrderLinesQuery(tx, BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn.ClauseIN(bxIDs));
        }

        public virtual ProductionOrderOperationObjectRow ProdOrderOperationGetByCodeInner(string code, bool flag1, bool flag2,
            BxPPSDALModule dal, BxIADONETTransaction tx)
        {
            ProductionOrderOperationObjectList operations = dal.ProdOrderOperationsQuery(tx,
                BxPPSDataSet.Me.ProductionOrderOperation.CodeColumn.ClauseEQ(code));
            // The first matching operation, or null when none has the code.
            return operations.Count > 0 ? operations[0] : null;
        }

        public virtual ProductionOrderOperationObjectRow ProdOrderOperationGetByCode(BxDBConnectionParams session, string code)
        {
            return ReadInOwnTransaction(session, (dal, tx) => ProdOrderOperationGetByCodeInner(code, false, false, dal, tx));
        }

        /// <summary>
        /// The material lines of the booking's production order that have a milestone type.
        /// </summary>
        public virtual ProductionOrders_LinesObjectList MaterialsGetAllMilestonedForProdOrderOperationAndPDCBookingInner(BxPPSDALModule dal,
            BxIADONETTransaction tx, BxPPSDataSet.PDCBookingRow pdcBooking)
        {
            // Every material row of the booking's production order is read first and then filtered
            // in memory.
            ProductionOrders_LinesObjectList materials = ProdOrderLinesQuery(tx,
                BxPPSDataSet.Me.ProductionOrders_Lines.DocEntryColumn.ClauseEQ(pdcBooking.ProductionOrderDocEntry) + " AND " +
                BxPPSDataSet.Me.ProductionOrders_Lines.RowTypeColumn.ClauseEQ((int)BxPPSDataSet.VVBOMRowTypeEnum.Material));
            // Lines whose milestone type is None are dropped, so only milestoned materials remain.
            materials.RemoveAll(l => l.MilestoneType == BxPPSDataSet.VVMilestoneTypeEnum.None);
            return materials;
        }

        /// <summary>
        /// The by- and intermediate product lines of the booking's production order in the milestone
        /// group of the booked operation, each with its planned in-house quantity: -BaseQuantity times
        /// the operation's in-house quantity when it is outsourced, else its planned quantity.
        /// </summary>
        public virtual ProductionOrders_LinesObjectList ProductsGetAllMilestonedForProdOrderOperationAndPDCBookingInner(BxPPSDALModule dal,
            BxIADONETTransaction tx, BxPPSDataSet.PDCBookingRow pdcBooking)
        {
            // The booked operation gives the quantities; its line in ProductionOrders_Lines, found
            // by the same ID, gives the milestone group.
            ProductionOrderOperationObjectRow operation = ProdOrderOperationGetByCodeInner(pdcBooking.ProductionOrderOperationID, false, false, dal, tx);
            ProductionOrders_LinesObjectRow operationLine = dal.ProdOrderLineQuery(tx,
                BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn.ClauseEQ(pdcBooking.ProductionOrderOperationID));

            ProductionOrders_LinesObjectList products = ProdOrderLinesQuery(tx, ProductLinesFilter(pdcBooking.ProductionOrderDocEntry));
            // Only products in the booked operation's milestone group remain.
            products.RemoveAll(l => l.MilestoneGroup != operationLine.MilestoneGroup);
            foreach (ProductionOrders_LinesObjectRow product in products)
            {
                // Worked case: BaseQuantity -0.5 and a non-outsourced operation planned at 10 give
                // 0.5 × 10 = 5; outsourced with 6 in house gives 3.
                product.PlannedInhouseQuantityTrans = -product.BaseQuantitySBO
                    * (operation.IsOutsourced ? operation.InHouseQuantity : operation.PlannedQuantity);
                // Accepting the change leaves the row Unchanged, so a later UpdateUserTable on
                // these rows does not write them because of the computed quantity.
                product.AcceptChanges();
            }
            return products;
        }

        /// <summary>
        /// The by- and intermediate product lines of the production order that the operation's line
        /// belongs to.
        /// </summary>
        public virtual ProductionOrders_LinesObjectList ProdOrderProductLinesQueryForOperationCode(BxDBConnectionParams session,
            string productionOrderOperationID)
        {
            // The DocEntry of the line whose BxID is the operation ID picks the production order.
            return ReadInOwnTransaction(session, (dal, tx) => ProdOrderLinesQuery(tx, ProductLinesFilter(dal.ProdOrderLineQuery(tx,
                BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn.ClauseEQ(productionOrderOperationID)).DocEntry)));
        }

        /// <summary>
        /// The warehouses of the production order line with that BxID, else of the production order
        /// with it (main products carry the order's BxID), else null.
        /// </summary>
        public virtual void ProdOrderProductGetWarehousesForBxID(BxDBConnectionParams session, string bxID,
            out string warehouseCode, out string rejectedWarehouseCode)
        {
            string[] warehouses = ReadInOwnTransaction(session, (dal, tx) =>
            {
                // A production order line with that BxID is preferred over the production order
                // itself.
                ProductionOrders_LinesObjectRow line = dal.ProdOrderLineQuery(tx, BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn.ClauseEQ(bxID));
                if (line != null) return new[] { line.WarehouseSBO, line.RejectedWarehouse };
                ProductionOrdersObjectRow prodOrder = dal.ProdOrderQuery(tx, BxPPSDataSet.Me.ProductionOrders.BxIDColumn.ClauseEQ(bxID), null);
                // With no match, both out values are null.
                return prodOrder != null ? new[] { prodOrder.WarehouseSBO, prodOrder.RejectedWarehouse } : new string[2];
            });
            warehouseCode = warehouses[0];
            rejectedWarehouseCode = warehouses[1];
        }

        private static ProductionOrders_LinesObjectList ProdOrderLinesQuery(BxIDALTransaction tx, string whereClause)
        {
            ProductionOrders_LinesObjectList lines = new ProductionOrders_LinesObjectList();
            lines.AddRange(tx.QueryDataTable<BxPPSDataSet.ProductionOrders_LinesDataTable>(whereClause).Rows.Cast<ProductionOrders_LinesObjectRow>());
            return lines;
        }

        private static string ProductLinesFilter(int prodOrderDocEntry)
        {
            // The parentheses matter: AND binds tighter than OR, so without them rows of other
            // orders with an intermediate row type would match.
            return BxPPSDataSet.Me.ProductionOrders_Lines.DocEntryColumn.ClauseEQ(prodOrderDocEntry) + " AND (" +
                BxPPSDataSet.Me.ProductionOrders_Lines.RowTypeColumn.ClauseEQ((int)BxPPSDataSet.VVBOMRowTypeEnum.Byproduct) + " OR " +
                BxPPSDataSet.Me.ProductionOrders_Lines.RowTypeColumn.ClauseEQ((int)BxPPSDataSet.VVBOMRowTypeEnum.IntermediateProduct) + ")";
        }

        #endregion

        #region PDC Bookings

        /// <summary>
        /// The rejected (or completed) quantity of the Done bookings of the work center and operation.
        /// </summary>
        public virtual decimal TotalCompletedOrRejectedQuantityBookedForWorkCenterAndOperationIDInner(BxPPSDALModule dal, BxIADONETTransaction tx,
            string workCenter, string productionOrderOperationID, bool rejected, bool flag2, bool flag3)
        {
            // Only bookings in the Done state count; the rejected flag chooses between the
            // rejected and the completed column.
            decimal total = 0.0M;
            foreach (BxPPSDataSet.PDCBookingRow booking in PDCBookingsQueryForWorkCenterAndOperationID(tx, workCenter, productionOrderOperationID,
                BxPPSDataSet.Me.PDCBooking.InventoryProcessStateColumn.ClauseEQ((int)BxPPSDataSet.VVPDCProcessStateEnum.Done)))
                total += rejected ? booking.RejectedQuantity : booking.CompletedQuantity;
            return total;
        }

        public virtual bool PDCBookingHasStartJobByWorkCenterAndOperationIDInner(BxPPSDALModule dal, BxIADONETTransaction tx,
            string workCenter, string productionOrderOperationID, bool flag)
        {
            // Any StartJob booking of the work center and operation counts, whatever its process
            // state.
            return PDCBookingsQueryForWorkCenterAndOperationID(tx, workCenter, productionOrderOperationID,
                BxPPSDataSet.Me.PDCBooking.PostingCodeColumn.ClauseEQ(BxPPSDataSet.VVPDCPostingCode.ToInt(BxPPSDataSet.VVPDCPostingCodeEnum.StartJob))).Count > 0;
        }

        public virtual BxPPSDataSet.PDCBookingRow PDCBookingGetByCodeInner(BxPPSDALModule dal, BxIADONETTransaction tx, string code)
        {
            // The first booking with the code, or null when none has it.
            return FirstOrNull(tx.QueryDataTable<BxPPSDataSet.PDCBookingDataTable>(BxPPSDataSet.Me.PDCBooking.CodeColumn.ClauseEQ(code)));
        }

        public virtual BxPPSDataSet.PDCBookingRow PDCBookingGetByCode(BxDBConnectionParams session, string code)
        {
            return ReadInOwnTransaction(session, (dal, tx) => PDCBookingGetByCodeInner(dal, tx, code));
        }

        /// <summary>
        /// Stores the booking under a new sequence code, set on the given row, and its rows under
        /// codes of their own; returns the new code.
        /// </summary>
        public virtual string PDCBookingCreateInner(BxPPSDALModule dal, BxIADONETTransaction tx,
            BxPPSDataSet.PDCBookingRow pdcBooking,
            BxPPSDataSet.PDCSerialBatchDataTable serialBatchNumbers,
            BxPPSDataSet.PDCMaterialQuantitiesDataTable usedMaterials,
            BxPPSDataSet.PDCProductQuantitiesDataTable issuedProducts,
            BxPPSDataSet.PDCOperationParametersDataTable pdcParameters,
            BxDictionary<string, object> udfValues)
        {
            // Create mode gives the booking and every child row new codes.
            PDCBookingWrite(tx, pdcBooking, serialBatchNumbers, usedMaterials, issuedProducts, pdcParameters, udfValues, true);
            return pdcBooking.Code;
        }

        /// <summary>
        /// Stores the booking as a change; its rows with an empty or temporary ("-") code are added
        /// under new codes, the others are written as their row state says.
        /// </summary>
        public virtual void PDCBookingUpdateInner(BxPPSDALModule dal, BxIADONETTransaction tx,
            BxPPSDataSet.PDCBookingRow pdcBooking,
            BxPPSDataSet.PDCSerialBatchDataTable serialBatchNumbers,
            BxPPSDataSet.PDCMaterialQuantitiesDataTable usedMaterials,
            BxPPSDataSet.PDCProductQuantitiesDataTable issuedProducts,
            BxPPSDataSet.PDCOperationParametersDataTable pdcParameters,
            BxDictionary<string, object> udfValues)
        {
            // Update mode keeps stored codes and gives new codes only to rows without one or with
            // a "-" code.
            PDCBookingWrite(tx, pdcBooking, serialBatchNumbers, usedMaterials, issuedProducts, pdcParameters, udfValues, false);
        }

        private void PDCBookingWrite(BxIADONETTransaction tx, BxPPSDataSet.PDCBookingRow pdcBooking,
            BxPPSDataSet.PDCSerialBatchDataTable serialBatchNumbers,
            BxPPSDataSet.PDCMaterialQuantitiesDataTable usedMaterials,
            BxPPSDataSet.PDCProductQuantitiesDataTable issuedProducts,
            BxPPSDataSet.PDCOperationParametersDataTable pdcParameters,
            BxDictionary<string, object> udfValues, bool create)
        {
            // Codes come from the sequence service of the transaction's session.
            BxISequenceService seq = BxPPS_BLLModulesManager.Get(tx.DBConnectionParams).GetSequenceService();
            if (create)
            {
                // The new code is set on the caller's own row, so PDCBookingCreateInner can return
                // it and the caller sees it.
                BxCoreUtility.SetCodeAndName(pdcBooking, seq.GetNextNumber());
                // The booking row is marked for insert even when it came in Unchanged.
                BxCoreUtility.SetRowStateAddedOrModified(pdcBooking, false);
            }
            else if (pdcBooking.RowState == DataRowState.Unchanged)
            {
                // An Unchanged booking is marked modified, so UpdateUserTable writes it instead of
                // skipping it; Added or Modified rows keep their state.
                BxCoreUtility.SetRowStateAddedOrModified(pdcBooking, true);
            }
            BxPPSDataSet.PDCBookingDataTable bookingTable = BxPPSDataSet.Me.NewPDCBookingDataTable();
            // ImportRow copies the row with its state into a fresh table, so only this booking is
            // written, not other rows of the caller's table.
            bookingTable.ImportRow(pdcBooking);
            tx.UpdateUserTable(bookingTable);
            // The caller's row reads Unchanged afterwards, matching what is stored.
            pdcBooking.AcceptChanges();

            // Child rows are written after the booking so they can carry its final code; parameter
            // rows keep it in PDCBookingCode, the others in BookingCode.
            PDCBookingWriteRows(tx, serialBatchNumbers, "BookingCode", pdcBooking.Code, seq, create);
            PDCBookingWriteRows(tx, usedMaterials, "BookingCode", pdcBooking.Code, seq, create);
            PDCBookingWriteRows(tx, issuedProducts, "BookingCode", pdcBooking.Code, seq, create);
            PDCBookingWriteRows(tx, pdcParameters, "PDCBookingCode", pdcBooking.Code, seq, create);

            // Without user-defined field values the write ends here.
            if (udfValues == null) return;
            foreach (KeyValuePair<string, object> udf in udfValues)
            {
                // One UPDATE per user-defined field: the field name is quoted as an identifier,
                // value and code are bound as parameters.
                using (NpgsqlCommand command = tx.CreateCommand("UPDATE " + BxCoreUtility.QDBTableName(BxPPSDataSet.Me.PDCBooking) +
                    " SET " + BxCoreUtility.QuoteIdentifier(udf.Key) + " = @value WHERE " + BxPPSDataSet.Me.PDCBooking.CodeColumn.QDBColumnName() + " = @code"))
                {
                    // A null value is written as SQL NULL.
                    command.Parameters.AddWithValue("value", udf.Value ?? DBNull.Value);
                    command.Parameters.AddWithValue("code", pdcBooking.Code);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gives the rows to insert (all of them, or those with an empty or "-" code) the booking code
        /// and a sequence code, then writes the table.
        /// </summary>
        private static void PDCBookingWriteRows(BxIADONETTransaction tx, DataTable table, string bookingCodeColumn, string bookingCode,
            BxISequenceService seq, bool allNew)
        {
            // A missing table means there are no rows of that kind to write.
            if (table == null) return;
            foreach (DataRow row in table.Rows)
            {
                // Deleted rows get no new code, but UpdateUserTable below still deletes them.
                if (row.RowState == DataRowState.Deleted) continue;
                string code = row["Code"] as string;
                // In update mode a row keeps a stored code; "-1" or an empty code gets a new one,
                // for example.
                if (!allNew && !code.IsEmpty() && !code.StartsWith("-")) continue;

                // The booking code is set before the row's own code, and the row is then marked
                // for insert.
                row[bookingCodeColumn] = bookingCode;
                BxCoreUtility.SetCodeAndName(row, seq.GetNextNumber());
                BxCoreUtility.SetRowStateAddedOrModified(row, false);
            }
            // Writes every row by its state, including rows left untouched above.
            tx.UpdateUserTable(table);
        }

        private static BxPPSDataSet.PDCBookingDataTable PDCBookingsQueryForWorkCenterAndOperationID(BxIDALTransaction tx,
            string workCenter, string productionOrderOperationID, string andWhereClause)
        {
            // andWhereClause is ANDed on as it is, so it must be a complete condition.
            return tx.QueryDataTable<BxPPSDataSet.PDCBookingDataTable>(
                BxPPSDataSet.Me.PDCBooking.WorkCenterColumn.ClauseEQ(workCenter) + " AND " +
                BxPPSDataSet.Me.PDCBooking.ProductionOrderOperationIDColumn.ClauseEQ(productionOrderOperationID) + " AND " + andWhereClause);
        }

        #endregion

        #region Auxiliary

        /// <summary>
        /// Runs a read in a read-only transaction of its own, on a DAL module of its own.
        /// </summary>
        private T ReadInOwnTransaction<T>(BxDBConnectionParams session, Func<BxPPSDALModule, BxIADONETTransaction, T> read)
        {
            // DAL module and read-only transaction belong to this one read and are disposed when
            // it ends.
            using (BxPPSDALModule dal = BxPPS_DALModulesManager.Get(session).GetDALModule())
            using (BxIADONETTransaction tx = StartADONETReadOnlyTransaction(dal, session))
            {
                try
                {
                    T result = read(dal, tx);
                    // Committing ends the read-only transaction before the result is returned.
                    tx.Commit();
                    return result;
                }
                catch (Exception ex)
                {
                    tx.Rollback();
                    // The new exception keeps the original message and carries the original as its
                    // inner exception.
                    throw new Exception(ex.Message, ex);
                }
            }
        }

        private static TRow FirstOrNull<TRow>(BxPPSDataSet.BxTable<TRow> table) where TRow : BxPPSDataSet.BxRow
        {
            // The first row or null; further rows are ignored.
            return table.Count > 0 ? table[0] : null;
        }

        #endregion
    }
}
