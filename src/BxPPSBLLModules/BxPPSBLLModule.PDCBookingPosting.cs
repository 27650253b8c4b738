/*
 * Posts a PDC booking to inventory and to production order statistics using two nested
 * transactions: a read-only ADO.NET transaction (atx) for queries and a transaction from
 * StartSBODITransaction (stx) for writes. The main method rejects unapproved bookings, runs a user
 * validation query, re-reads the stored process state so that a booking already Done is skipped,
 * and then gathers the operation, its allocations, product and material quantity rows and
 * serial/batch rows. It creates any missing serial/batch rows, fills request tables through the
 * InventoryTransactions_* builders and executes them. It then updates the allocation row,
 * recalculates the operation state, adds quantities and durations by posting code, runs a second
 * validation and marks the booking Done before committing stx and then atx. The static helpers
 * fill row properties, and AppendResult joins error messages.
 */
using System;
using System.Collections.Generic;
using BxDALInterfaces;
using BxLibCore;
using BxPPS_BLL;
using BxPPSDALModules;
using BxPPSDataSets;
using BxPPSDataObjectSet = BxPPSDataSets.DataObjects.BxPPSDataObjectSet;

namespace BxPPSBLLModules
{
    public partial class BxPPSBLLModule : BxBLLModule
    {
        #region PDC

        /// <summary>
        /// Returns null when the booking was posted or needed no work. It returns a message without
        /// throwing for an unapproved booking, a failed user validation or failed inventory
        /// transactions. Any exception is wrapped and rethrown after the open transactions are
        /// rolled back. On success the booking row ends with InventoryProcessState Done, a process
        /// date and time, and an empty error, and these are written through stx.
        /// </summary>
        protected virtual string PDCBookingPerformInventoryTransactionsAndUpdateStatistics(
            BxDBConnectionParams session,
            BxPPSDataSet.PDCBookingRow booking)
        {
            // The check applies only when NeedsApproval is set, so a booking that does not need
            // approval passes whatever IsApproved holds. This check runs before any connection or
            // transaction is opened.
            if (booking.NeedsApproval && (!booking.IsApproved))
            {
                return "Attempt to process non-approved PDC Booking " + booking.Code;
            }
            // Both the DAL module and the read-only transaction are disposed by the using blocks
            // on every exit path. Every query in this method runs on atx, and every write runs on
            // the nested stx.
            using (var dal = BxPPS_DAL.BxPPS_DALModulesManager.Get(session).GetDALModule())
            using (var atx = StartADONETReadOnlyTransaction(dal, session))
            {
                // Any exception in this block, including the "DI transaction Error" rethrown by
                // the inner catch, rolls back atx and is wrapped again. A caller therefore sees
                // messages of the form "Any Error DI transaction Error ...".
                try
                {
                    // Stays null unless InventoryTransactions_ExecutingInventoryTransactions sets
                    // it through ref. A null result means success to the caller.
                    string result = null;
                    // This tests the in-memory row only. If that row already says Done, all
                    // posting work is skipped, atx is committed and null is returned.
                    if (booking.InventoryProcessState != BxPPSDataSet.VVPDCProcessStateEnum.Done)
                    {
                        // The first user validation query runs on the read-only transaction before
                        // the write transaction is opened. Any non-empty text aborts with the
                        // localized prefix, and nothing is written.
                        var userValidationSQLError = UserQueryExecute_PDCBookingValidateBefore(atx, booking);
                        if (!BxLibCore.BxCoreUtility.IsEmpty(userValidationSQLError))
                        {
                            atx.Rollback();
                            return BxPPSLocalization.L.PDCUserValidationSQL + " " + userValidationSQLError;
                        }

                        // The write transaction is nested inside atx. The inner catch rolls it
                        // back before atx is handled by the outer catch.
                        using (var stx = StartSBODITransaction(dal, session))
                        {
                            try
                            {
                                // This is the first operation issued on stx, and it runs before
                                // the stored booking state is read back.
                                dal.DoDummyUpdateToAvoidConcurrencyProblemsForDI(stx);

                                // Overwrites the in-memory InventoryProcessState with the value
                                // stored in the database, read through stx. A booking posted by
                                // another run since this row was loaded is caught here. Both
                                // transactions are then rolled back and null is returned, so the
                                // caller treats it as success.
                                SetBookingInventoryProcessStateToPDCBookingDataRow(booking, stx);
                                if (booking.InventoryProcessState == BxPPSDataSet.VVPDCProcessStateEnum.Done)
                                {
                                    //No need to perform this aczion.
                                    stx.Rollback();
                                    atx.Rollback();
                                    return result;
                                }

                                // Load operations of that booking
                                var operations = dal.ProdOrderOperationsQuery(atx, BxDALModuleBase.ClauseEQ(BxPPSDataSet.Me.ProductionOrderOperation.CodeColumn, booking.ProductionOrderOperationID));

                                // Holds every allocation of the booking's operation. The updated
                                // allocation row is later swapped into this table, and the table
                                // drives the operation state recalculation.
                                var bookingResources =
                                    dal.ResourceAllocationQuery(
                                        atx,
                                        BxDALModuleBase.ClauseEQ(BxPPSDataSet.Me.ResourceAllocation.ProductionOrderOperationIDColumn,
                                                                 booking.ProductionOrderOperationID));

                                // Decides whether an allocation row gets posting-code updates and
                                // is saved through stx.
                                var hasAllocationCode = !BxCoreUtility.IsEmpty(booking.AllocationCode);
                                // Starts as an empty table and is replaced by query results only
                                // when the booking carries an allocation code.
                                BxPPSDataSet.ResourceAllocationDataTable resources = BxPPSDataSet.Me.NewResourceAllocationDataTable();
                                if (hasAllocationCode)
                                {
                                    // Find Resource Allocation Row from booking.AllocationCode
                                    resources = dal.WorkCenterAllocationsQuery(atx, BxDALModuleBase.ClauseEQ(BxPPSDataSet.Me.ResourceAllocation.CodeColumn, booking.AllocationCode));
                                    // Any exception during the lookup is swallowed and treated the
                                    // same as finding no usable allocation.
                                    try
                                    { // in some situation booking.AllocationCode id wrong, so this code
                                        // Falls back to the allocations of the booking's operation
                                        // when the code does not match exactly one row. If the
                                        // operation has exactly one allocation, the booking's
                                        // AllocationCode is rewritten to that row's code. For
                                        // example, a code that matches 0 rows on an operation with
                                        // 1 allocation ends up corrected to that allocation's
                                        // code.
                                        if (resources.Count != 1)
                                            resources = dal.WorkCenterAllocationsQuery(atx, BxDALModuleBase.ClauseEQ(BxPPSDataSet.Me.ResourceAllocation.ProductionOrderOperationIDColumn, booking.ProductionOrderOperationID));
                                        // When the code finds no single row and the operation has
                                        // zero or several allocations, resources becomes null and
                                        // the allocation update below is skipped.
                                        if (resources.Count == 1)
                                            booking.AllocationCode = resources[0].Code;
                                        else
                                            resources = null;
                                    }
                                    catch
                                    {
                                        resources = null;
                                    }
                                    // Clearing the flag keeps updatedAllocationRow null and skips
                                    // the "Set Allocation Additonal Props" block.
                                    if (resources == null)
                                        hasAllocationCode = false;
                                }
                                // This is the same row object that is written later through
                                // stx.UpdateUserTable(resources), so the posting-code changes made
                                // to it are the ones saved.
                                BxPPSDataSet.ResourceAllocationRow updatedAllocationRow = null;
                                if (hasAllocationCode)
                                    updatedAllocationRow = resources[0];
                                // Load all production order product lines
                                var allProductionOrderProductLines = ProdOrderProductLinesQueryForOperationCode(session, booking.ProductionOrderOperationID);

                                #region Set Prod. Order Props For Product Lines

                                // Collects the distinct codes of every operation of the whole
                                // production order, matched by DocEntry, and not only the booked
                                // operation.
                                var opCodes = new List<string>();

                                // Find Prod. Order Booking Item(s)
                                var operationsThisBooking = dal.ProdOrderOperationsQuery(
                                    atx,
                                    BxDALModuleBase.ClauseEQ(
                                            BxPPSDataSet.Me.ProductionOrderOperation.ProductionOrderDocEntryColumn,
                                            booking.ProductionOrderDocEntry));

                                foreach (var opRow in operationsThisBooking)
                                {
                                    // The Contains check keeps each operation code once, so the IN
                                    // clause below has no duplicates.
                                    if (!opCodes.Contains(opRow.Code)) opCodes.Add(opRow.Code);
                                }

                                // Selects ByProduct or UseFactor rows. The parentheses make the
                                // AND appended below apply to both alternatives.
                                var ORwhere = "(" +
                                            BxDALModuleBase.ClauseEQ(
                                                    BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductTypeColumn,
                                                    BxPPSDataSet.VVProductType.ToInt(BxPPSDataSet.VVProductTypeEnum.ByProduct))
                                                    + " OR " +
                                                    BxDALModuleBase.ClauseEQ(
                                                    BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductTypeColumn,
                                                    BxPPSDataSet.VVProductType.ToInt(BxPPSDataSet.VVProductTypeEnum.UseFactor))
                                            + ")";
                                BxPPSDataSet.PurchaseOrderLineProductsDataTable poLineProdsTable = null;
                                // With no operation codes the IN clause would be empty, so the
                                // query is skipped and an empty table is used instead.
                                if (opCodes.Count > 0)
                                {
                                    ORwhere += " AND " + BxCoreUtility.ClauseIN(BxPPSDataSet.Me.PurchaseOrderLineProducts.ProductionOrderOperationIDColumn, opCodes);
                                    poLineProdsTable = dal.PurchaseOrderLineProductsQuery(atx, ORwhere);
                                }
                                else
                                    poLineProdsTable = BxPPSDataSet.Me.NewPurchaseOrderLineProductsDataTable();

                                // Product quantity rows of every PDC booking of this production
                                // order, not only the current booking.
                                var productBookings =
                                    dal.PDCProductQuantitiesQueryForProdOrderDocEntry(atx, booking.ProductionOrderDocEntry);
                                // set product lines
                                var itemToProdLinesForByProductsAndFactors = new BxDictionary<string, BxPPSDataObjectSet.ProductionOrders_LinesObjectRow>();
                                // Maps a production order product line ID to its line object for
                                // ByProduct and UseFactor rows. This loop uses the order's booked
                                // product rows, and the next loop adds lines from
                                // poLineProdsTable. InventoryTransactions_HeaderByProducts
                                // receives the map.
                                foreach (BxPPSDataSet.PDCProductQuantitiesRow pRow in productBookings.Rows)
                                {
                                    if ((pRow.ProductType == BxPPSDataSet.VVProductTypeEnum.ByProduct || pRow.ProductType == BxPPSDataSet.VVProductTypeEnum.UseFactor) &&
                                        (!itemToProdLinesForByProductsAndFactors.ContainsKey(pRow.ProductionOrderProductLineID)))
                                    {
                                        // Issues one line query per distinct product line ID,
                                        // because the ContainsKey check above skips IDs that are
                                        // already mapped.
                                        var prodLine = dal.ProdOrderLineQuery(atx,
                                                                              BxDALModuleBase.ClauseEQ(
                                                                                      BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn,
                                                                                      pRow.ProductionOrderProductLineID));
                                        itemToProdLinesForByProductsAndFactors.Add(pRow.ProductionOrderProductLineID, prodLine);
                                    }
                                }
                                // set product lines or PO lines
                                foreach (BxPPSDataSet.PurchaseOrderLineProductsRow pRow in poLineProdsTable.Rows)
                                {
                                    // Adds only the line IDs that were not already mapped from the
                                    // PDC product bookings, so the map has no duplicate keys.
                                    if ((pRow.ProductType == BxPPSDataSet.VVProductTypeEnum.ByProduct || pRow.ProductType == BxPPSDataSet.VVProductTypeEnum.UseFactor) &&
                                        (!itemToProdLinesForByProductsAndFactors.ContainsKey(pRow.ProductionOrderProductLineID)))
                                    {
                                        var prodLine = dal.ProdOrderLineQuery(atx,
                                                                              BxDALModuleBase.ClauseEQ(
                                                                                      BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn,
                                                                                      pRow.ProductionOrderProductLineID));
                                        itemToProdLinesForByProductsAndFactors.Add(pRow.ProductionOrderProductLineID, prodLine);
                                    }
                                }

                                #endregion

                                // Filled with distinct material codes and then product codes by
                                // the two helpers below, so the items can be loaded in a single
                                // query.
                                var itemCodes = new List<string>();

                                #region MaterialLines
                                // Set Materials
                                BxPPSDataSet.PDCMaterialQuantitiesDataTable pdcMaterialsThisBooking =
                                    dal.PDCMaterialQuantitiesQuery(atx,
                                                                   BxDALModuleBase.ClauseEQ(
                                                                           BxPPSDataSet.Me.PDCMaterialQuantities.BookingCodeColumn,
                                                                           booking.Code));
                                // Besides adding codes and copying the order document fields, this
                                // throws if any material line belongs to a different production
                                // order. The inner catch then rolls back stx.
                                SetProdOrderPropertiesForPDCMaterialLines(booking, dal, atx, itemCodes, pdcMaterialsThisBooking);
                                #endregion

                                #region ProductLines
                                // Set Products
                                BxPPSDataSet.PDCProductQuantitiesDataTable pdcProductsThisBooking =
                                    dal.PDCProductQuantitiesQuery(atx,
                                                                   BxDALModuleBase.ClauseEQ(
                                                                           BxPPSDataSet.Me.PDCProductQuantities.BookingCodeColumn,
                                                                           booking.Code));
                                // Only ProdOrderMain product rows are checked against the
                                // booking's production order and receive its document number and
                                // entry.
                                SetProdOrderPropertiesForPDCProductLines(booking, dal, atx, itemCodes, pdcProductsThisBooking);
                                #endregion

                                // query all relevant items from database
                                BxPPSDataSet.ItemsDataTable components = ItemsQueryByItemCodes_InTX(atx, itemCodes);

                                // query all serial/batch quantities per prod pos. for complete order
                                BxPPSDataSet.PDCSerialBatchDataTable pdcSerialBatchQuantities =
                                    dal.PDCSerialBatchQuery(atx,
                                                            BxDALModuleBase.ClauseEQ(
                                                                    BxPPSDataSet.Me.PDCSerialBatch.BookingCodeColumn, booking.Code));

                                // create serial/batch quantities if not already done
                                BxPPSDataSet.PDCSerialBatchDataTable newlyCreatedSerialBatches =
                                    BxPPSDataSet.Me.NewPDCSerialBatchDataTable();
                                // A material gets generated serial/batch rows only when its item
                                // manages batch or serial numbers and this booking has no material
                                // serial/batch row for that item code yet.
                                foreach (BxPPSDataSet.PDCMaterialQuantitiesRow pdcMaterialQRow in pdcMaterialsThisBooking.Rows)
                                {
                                    BxPPSDataSet.ItemsRow itemsRow = components.FindByItemCode(pdcMaterialQRow.MaterialCode);
                                    // check if need to generate serial/batch quantities
                                    var quantRowWithMatchingSerBat = false;
                                    // A single material row with the same item code is enough to
                                    // suppress generation, whatever quantity it holds.
                                    foreach (var pdcSerialBatchRow in pdcSerialBatchQuantities)
                                    {
                                        if (pdcSerialBatchRow.IsForMaterial == true && pdcSerialBatchRow.ItemCode == pdcMaterialQRow.MaterialCode)
                                        {
                                            quantRowWithMatchingSerBat = true;
                                            break;
                                        }
                                    }

                                    // Items that manage neither batches nor serials are never
                                    // given generated rows. The new rows are collected in
                                    // newlyCreatedSerialBatches and not yet written.
                                    if ((!quantRowWithMatchingSerBat) && (itemsRow.ManageBatchNumbersSBO || itemsRow.ManageSerialNumbersSBO))
                                    {
                                        // generate serial/batch quantities from user query
                                        GenerateSerialBatchQuantitiesForMaterialFromUserQuery_PDC(stx, booking,
                                                                                                    pdcMaterialQRow, itemsRow,
                                                                                                    newlyCreatedSerialBatches,
                                        BxPPS_BLL.BxPPS_BLLModulesManager.Get(session).GetSequenceService());
                                    }
                                }
                                // Products are handled like materials, except that only rows with
                                // IsForMaterial false count as existing. Generation is also split
                                // by the completed and rejected quantity.
                                foreach (BxPPSDataSet.PDCProductQuantitiesRow pdcProductQRow in pdcProductsThisBooking.Rows)
                                {
                                    BxPPSDataSet.ItemsRow itemsRow = components.FindByItemCode(pdcProductQRow.ProductCode);
                                    // check if need to generate serial/batch quantities
                                    var quantRowWithMatchingSerBat = false;
                                    foreach (var pdcSerialBatchRow in pdcSerialBatchQuantities)
                                    {
                                        if (pdcSerialBatchRow.IsForMaterial == false && pdcSerialBatchRow.ItemCode == pdcProductQRow.ProductCode)
                                        {
                                            quantRowWithMatchingSerBat = true;
                                            break;
                                        }
                                    }
                                    // A product with both quantities positive gets two generation
                                    // calls, first with the flag false (completed) and then true
                                    // (rejected). A product with both quantities zero gets none.
                                    if ((!quantRowWithMatchingSerBat) && (itemsRow.ManageBatchNumbersSBO || itemsRow.ManageSerialNumbersSBO))
                                    {
                                        // generate serial/batch quantities from user query
                                        if (pdcProductQRow.CompletedQuantity > 0.0M)
                                            GenerateSerialBatchQuantitiesForProductFromUserQuery_PDC(stx, booking,
                                                                                            pdcProductQRow, itemsRow, false,
                                                                                            newlyCreatedSerialBatches,
                                        BxPPS_BLLModulesManager.Get(session).GetSequenceService());
                                        if (pdcProductQRow.RejectedQuantity > 0.0M)
                                            GenerateSerialBatchQuantitiesForProductFromUserQuery_PDC(stx, booking,
                                                                                pdcProductQRow, itemsRow, true,
                                                                                newlyCreatedSerialBatches,
                                        BxPPS_BLLModulesManager.Get(session).GetSequenceService());
                                    }
                                }

                                // import newly created Materials & Products
                                stx.UpdateUserTable(newlyCreatedSerialBatches);
                                // After the new rows are written through stx, they are merged into
                                // pdcSerialBatchQuantities so the request builders see existing
                                // and generated rows together.
                                foreach (BxPPSDataSet.PDCSerialBatchRow serBatRow in newlyCreatedSerialBatches)
                                {
                                    pdcSerialBatchQuantities.ImportRow(serBatRow);
                                }

                                // prepare batch input for DI-API Material Iterations
                                int requestLineCode = 1;
                                // Six request tables are filled by the two builders below and
                                // consumed by the executing method. The goods issue lines and the
                                // adjustment lines use the same table type but are kept apart.
                                BxPPSDataSet.IssueForProductionLineRequestDataTable issueForProdLines = BxPPSDataSet.Me.NewIssueForProductionLineRequestDataTable();
                                BxPPSDataSet.GoodsIssueLineRequestDataTable goodsIssueLines = BxPPSDataSet.Me.NewGoodsIssueLineRequestDataTable();
                                BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable receiptFromProdMainProducts = BxPPSDataSet.Me.NewReceiptFromProductionMainProductLineRequestDataTable();
                                BxPPSDataSet.ReceiptFromProductionByOrUfProductLineRequestDataTable receiptFromProdByUfProducts = BxPPSDataSet.Me.NewReceiptFromProductionByOrUfProductLineRequestDataTable();
                                BxPPSDataSet.GoodsIssueLineRequestDataTable goodsIssueAdjustmentLines = BxPPSDataSet.Me.NewGoodsIssueLineRequestDataTable();
                                BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable issueReceiptLineSerialBatches = BxPPSDataSet.Me.NewIssueReceiptLineSerialBatchRequestDataTable();

                                requestLineCode = InventoryTransactions_Materials(dal, atx, pdcMaterialsThisBooking, pdcSerialBatchQuantities, requestLineCode, issueForProdLines, receiptFromProdByUfProducts, issueReceiptLineSerialBatches);
                                requestLineCode = InventoryTransactions_HeaderByProducts(session, dal, atx, itemToProdLinesForByProductsAndFactors, pdcProductsThisBooking, pdcSerialBatchQuantities, requestLineCode, goodsIssueLines, receiptFromProdMainProducts, receiptFromProdByUfProducts, goodsIssueAdjustmentLines, issueReceiptLineSerialBatches);

                                // Runs the prepared requests on stx. Errors come back through
                                // result rather than as exceptions.
                                InventoryTransactions_ExecutingInventoryTransactions(booking, dal, atx, ref result, stx, issueForProdLines, goodsIssueLines, receiptFromProdMainProducts, receiptFromProdByUfProducts, goodsIssueAdjustmentLines, issueReceiptLineSerialBatches);

                                // A non-empty result aborts before any statistics are written,
                                // rolls back both transactions and returns the message to the
                                // caller.
                                if (!BxCoreUtility.IsEmpty(result))
                                {
                                    // do not execute the block below
                                    stx.Rollback();
                                    atx.Rollback();
                                    return result;
                                }

                                #region Set Allocation Additonal Props
                                //if hasAllocationCode we have a PDCBooking resource line where we can store additional data
                                if (hasAllocationCode)
                                {
                                    // set posting code for PDC booking allocation row
                                     SetAllocationRowPropertiesByPostingCode(booking, updatedAllocationRow);

                                        // Replaces the matching allocation in bookingResources
                                        // with a copy of the updated row, so the state
                                        // recalculation below sees the new OperationState. Only
                                        // the first row with the same Code is replaced.
                                        foreach (BxPPSDataSet.ResourceAllocationRow resLine in bookingResources.Rows)
                                        {
                                            if (resLine.Code == updatedAllocationRow.Code)
                                            {
                                                // Remove, add a typed clone and break. The break is
                                                // required because the table is changed while the
                                                // foreach runs over it.
                                                bookingResources.RemoveResourceAllocationRow(resLine);
                                                BxPPSDataSet.ResourceAllocationRow cloneRow = bookingResources.NewResourceAllocationRow();
                                                BxLibCore.BxCoreUtility.CloneRowTyped(updatedAllocationRow, cloneRow);
                                                bookingResources.AddResourceAllocationRow(cloneRow);
                                                break;
                                            }
                                        }
                                    
                                    // resources holds the single updated allocation row, which is
                                    // saved through stx here.
                                    if (hasAllocationCode)
                                         stx.UpdateUserTable(resources);
                                }
                                #endregion

                                #region Recalculate Operation State
                                // Uses the first row returned by the query on the booking's
                                // operation code as the operation to update.
                                var operation = operations[0];
                                bool anyResNotNew = false;
                                bool anyResNotClosed = true;
                                // The operation state is derived from all its allocations.
                                // Example: allocations {CLOSED, PAUSED} give anyResNotNew true and
                                // anyResNotClosed false, so the state is InProgress. Only
                                // closed allocations give Closed, and {NEW} gives Open. With no allocations
                                // both flags keep their start values and the state is Open.
                                foreach (BxPPSDataSet.ResourceAllocationRow resLine in bookingResources.Rows)
                                {
                                    // States not listed in this switch leave both flags unchanged.
                                    switch (resLine.OperationState)
                                    {
                                        case BxPPSDataSet.VVOperationResourceStateEnum.NEW:
                                            anyResNotClosed = false;
                                            break;
                                        case BxPPSDataSet.VVOperationResourceStateEnum.IN_SETUP:
                                        case BxPPSDataSet.VVOperationResourceStateEnum.IN_JOB:
                                        case BxPPSDataSet.VVOperationResourceStateEnum.IN_TEARDOWN:
                                        case BxPPSDataSet.VVOperationResourceStateEnum.PAUSED:
                                            anyResNotNew = true;
                                            anyResNotClosed = false;
                                            break;
                                        case BxPPSDataSet.VVOperationResourceStateEnum.CLOSED:
                                            anyResNotNew = true;
                                            break;
                                    }
                                }
                                // The order of these assignments matters: Open first, then
                                // InProgress when any allocation has started, and Closed only when
                                // none is still NEW or running.
                                operation.State = BxPPSDataSet.VVOperationLineStateEnum.Open;
                                if (anyResNotNew)
                                    operation.State = BxPPSDataSet.VVOperationLineStateEnum.InProgress;
                                if (anyResNotNew && anyResNotClosed)
                                    operation.State = BxPPSDataSet.VVOperationLineStateEnum.Closed;
                                #endregion

                                #region Update Prod. Order Statistics
                                // update Product Line Completed Quantities
                                foreach (BxPPSDataSet.PDCProductQuantitiesRow quantRow in pdcProductsThisBooking.Rows)
                                {
                                    // Found by a linear search on BxID through all product lines
                                    // of the operation. A line that is not found leaves the
                                    // statistics untouched.
                                    BxPPSDataObjectSet.ProductionOrders_LinesObjectRow prodLine = null;

                                    // find the exactly corresponding prod. line
                                    foreach (BxPPSDataObjectSet.ProductionOrders_LinesObjectRow row in allProductionOrderProductLines)
                                    {
                                        if (row.BxID == quantRow.ProductionOrderProductLineID)
                                        {
                                            prodLine = row;
                                            break;
                                        }
                                    }

                                    // set quantities to prod line
                                    if (prodLine != null)
                                    {
                                        // Only positive quantities are added. For example,
                                        // Completed 5 and Rejected 0 on an outsourced operation
                                        // add 5 to CompletedQuantity and
                                        // CompletedOutsourcedQuantity and leave the rejected
                                        // totals unchanged.
                                        if (quantRow.CompletedQuantity > 0)
                                        {
                                            prodLine.CompletedQuantity += quantRow.CompletedQuantity;
                                            if (operation.IsOutsourced) prodLine.CompletedOutsourcedQuantity += quantRow.CompletedQuantity;
                                        }
                                        if (quantRow.RejectedQuantity > 0)
                                        {
                                            prodLine.RejectedQuantity += quantRow.RejectedQuantity;
                                            if (operation.IsOutsourced) prodLine.RejectedOutsourcedQuantity += quantRow.RejectedQuantity;
                                        }
                                    }
                                    else
                                    {
                                        // bad setup in item list / prod order data
                                    }
                                }

                                // update PDC Booking operation stats
                                SetOperationRowPropertiesByPostingCode(booking, operation);

                                // save updated operations to data table
                                BxPPSDataSet.ProductionOrderOperationDataTable prodOperationTable = BxPPSDataSet.Me.NewProductionOrderOperationDataTable();
                                // Every saved row is marked added or modified so that
                                // UpdateUserTable writes it.
                                operations.SaveToDataTableWithAllProperties(prodOperationTable);
                                foreach (BxPPSDataSet.ProductionOrderOperationRow prodOperationRow in prodOperationTable)
                                    BxLibCore.BxCoreUtility.SetRowStateAddedOrModified(prodOperationRow, true);

                                // import all stats related to the prod order inside the db user tables
                                stx.UpdateUserTable(prodOperationTable);
                                // The temporary table is cleared once it has been written through
                                // stx.
                                BxPPSDataSet.ClearDisposeNullDataTable(prodOperationTable);
                                // Persists the completed and rejected totals accumulated on the
                                // product line objects above.
                                dal.ProdOrderLineUpdateCompletedAndRejectedQuantities(stx, allProductionOrderProductLines);
                                #endregion

                                // last try to sort out SQL errors
                                userValidationSQLError = UserQueryExecute_PDCBookingValidateAfter(stx, booking);
                                // The second validation runs on stx, the transaction holding the
                                // pending updates. A non-empty message still rolls everything back
                                // at this late point.
                                if (!BxCoreUtility.IsEmpty(userValidationSQLError))
                                {
                                    stx.Rollback();
                                    atx.Rollback();
                                    return
                                        BxPPSLocalization.L.PDCUserValidationSQL + " " + userValidationSQLError;
                                }

                                #region Update Inventory and Statistic Stats for PDC Booking

                                // The process date and time come from the session's server clock.
                                // The date keeps only the day, and the time keeps hours and
                                // minutes, so 14:37:52 becomes 14:37.
                                DateTime serverNow = session.GetDateTimeNow();
                                booking.InventoryProcessDate = new DateTime(serverNow.Year, serverNow.Month, serverNow.Day);
                                booking.InventoryProcessTime = new BxTime(serverNow.Hour, serverNow.Minute);
                                // Setting Done here is what later runs use to skip this booking,
                                // both in the in-memory check and in the database re-read.
                                booking.InventoryProcessState = BxPPSDataSet.VVPDCProcessStateEnum.Done;
                                booking.InventoryProcessError = "";
                                // Writes the booking's whole table through stx.
                                stx.UpdateUserTable(booking.Table);

                                // stx is committed before atx, which is committed after the inner
                                // using block ends.
                                stx.Commit();
                                #endregion

                            }
                            catch (Exception e1)
                            {
                                // Rolls back only if the transaction is still open, then wraps the
                                // exception with the "DI transaction Error" prefix for the outer
                                // catch.
                                if (stx.InTransaction) stx.Rollback();
                                throw new Exception("DI transaction Error " + e1.Message, e1);
                            }
                        }
                    }
                    // Reached either when the booking was already Done on entry or after stx has
                    // been committed.
                    atx.Commit();
                    return result;

                }
                catch (Exception e)
                {
                    atx.Rollback();
                    throw new Exception("Any Error " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Reads the stored process state of the booking's Code through stx and converts it to the
        /// enum. The row is left unchanged when no database row matches.
        /// </summary>
        private static void SetBookingInventoryProcessStateToPDCBookingDataRow(
            BxPPSDataSet.PDCBookingRow booking, BxISBODITransaction stx)
        {
            // Table and column names are quoted by BxCoreUtility, and the filter is an equality on
            // the booking code.
            var sql = "SELECT " + BxCoreUtility.QDBColumnName(BxPPSDataSet.Me.PDCBooking.InventoryProcessStateColumn) +
                     " FROM " + BxCoreUtility.QDBTableName(BxPPSDataSet.Me.PDCBooking) +
                     " WHERE " + BxCoreUtility.ClauseEQ(BxPPSDataSet.Me.PDCBooking.CodeColumn, booking.Code);
            using (var recs = stx.GetRecordset(sql))
            {
                if (!recs.EoF)
                {
                    booking.InventoryProcessState = BxPPSDataSet.VVPDCProcessState.ToEnum(
                        recs.GetFieldInt(BxCoreUtility.DBColumnName(BxPPSDataSet.Me.PDCBooking.InventoryProcessStateColumn)));
                }
            }
        }

        /// <summary>
        /// Adds each distinct product code to itemCodes. For ProdOrderMain rows it loads the
        /// production order line and requires its DocumentAbsoluteEntrySBO to equal the booking's
        /// ProductionOrderDocEntry, throwing a localized exception otherwise. Matching rows receive
        /// the booking's document number and entry.
        /// </summary>
        private static void SetProdOrderPropertiesForPDCProductLines(BxPPSDataSet.PDCBookingRow booking, BxPPSDALModule dal,
            BxIADONETTransaction atx, List<string> itemCodes, BxPPSDataSet.PDCProductQuantitiesDataTable pdcProductsThisBooking)
        {
            foreach (BxPPSDataSet.PDCProductQuantitiesRow pdcProdQuantRow in pdcProductsThisBooking.Rows)
            {
                if (!itemCodes.Contains(pdcProdQuantRow.ProductCode))
                    itemCodes.Add(pdcProdQuantRow.ProductCode);
                // get complementary props from relevant data if type Prod Order Main Line
                if (pdcProdQuantRow.ProductType == BxPPSDataSet.VVProductTypeEnum.ProdOrderMain)
                {
                    BxPPSDataObjectSet.ProductionOrders_LinesObjectRow prodOrdLine = dal.ProdOrderLineQuery(atx,
                        BxDALModuleBase.ClauseEQ(BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn, pdcProdQuantRow.ProductionOrderOperationID));
                    if (prodOrdLine.DocumentAbsoluteEntrySBO != booking.ProductionOrderDocEntry)
                        throw new Exception(BxPPSLocalization.L.DocNumbersDifferentFormat(
                            prodOrdLine.DocNumberTrans.ToString(), booking.ProductionOrderDocNum));
                    pdcProdQuantRow.ProdOrderDocNum = booking.ProductionOrderDocNum;
                    pdcProdQuantRow.ProdOrderDocEntry = booking.ProductionOrderDocEntry;
                }
            }
        }

        /// <summary>
        /// Adds each distinct material code to itemCodes. For every material row, of any type, it
        /// loads the material's production order line and throws a localized exception if that line
        /// belongs to another production order. Otherwise it copies the booking's document entry
        /// and number and the line's LineNumberSBO.
        /// </summary>
        private static void SetProdOrderPropertiesForPDCMaterialLines(BxPPSDataSet.PDCBookingRow booking, BxPPSDALModule dal,
            BxIADONETTransaction atx, List<string> itemCodes,
            BxPPSDataSet.PDCMaterialQuantitiesDataTable pdcMaterialsThisBooking)
        {
            foreach (BxPPSDataSet.PDCMaterialQuantitiesRow pdcMatQuantRow in pdcMaterialsThisBooking.Rows)
            {
                // find all relevant item codes (used below to find item properties)
                if (!itemCodes.Contains(pdcMatQuantRow.MaterialCode))
                    itemCodes.Add(pdcMatQuantRow.MaterialCode);
                // get complementary props from relevant data
                BxPPSDataObjectSet.ProductionOrders_LinesObjectRow prodOrdCompLine = dal.ProdOrderLineQuery(atx,
                    BxDALModuleBase.ClauseEQ(BxPPSDataSet.Me.ProductionOrders_Lines.BxIDColumn, pdcMatQuantRow.ProductionOrderMaterialLineID));
                if (prodOrdCompLine.DocumentAbsoluteEntrySBO != booking.ProductionOrderDocEntry)
                    throw new Exception(BxPPSLocalization.L.DocNumbersDifferentFormat(
                        prodOrdCompLine.DocNumberTrans.ToString(), booking.ProductionOrderDocNum));
                pdcMatQuantRow.ProdOrderDocEntry = booking.ProductionOrderDocEntry;
                pdcMatQuantRow.ProdOrderDocNum = booking.ProductionOrderDocNum;
                pdcMatQuantRow.ProdOrderDocLine = prodOrdCompLine.LineNumberSBO;
            }
        }

        /// <summary>
        /// Adds booking values to the operation totals by posting code. 700 adds only job time. 300
        /// and 400 add quantities and job time. 500, 501 and 401 add quantities and setup time.
        /// 310, 311 and 690 add teardown time. For example, a 300 booking with 10 completed, 2
        /// rejected and duration 1.5 adds 10 and 2 to both the quantity and booked quantity totals
        /// and 1.5 to BookedJob. Any other code changes nothing.
        /// </summary>
        private static void SetOperationRowPropertiesByPostingCode(BxPPSDataSet.PDCBookingRow booking,
                                                                    BxPPSDataObjectSet.ProductionOrderOperationObjectRow operationRow)
        {
            switch (booking.PostingCode)
            {
                case BxPPSDataSet.VVPDCPostingCodeEnum._700_ProductionReport_Full:
                    operationRow.BookedJob += booking.MachineDuration;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum._300_ProductionReportFinal_Machine:
                case BxPPSDataSet.VVPDCPostingCodeEnum._400_ReportFinal_Labour:
                    operationRow.CompletedQuantity += booking.CompletedQuantity;
                    operationRow.RejectedQuantity += booking.RejectedQuantity;
                    operationRow.BookedCompletedQuantity += booking.CompletedQuantity;
                    operationRow.BookedRejectedQuantity += booking.RejectedQuantity;
                    operationRow.BookedJob += booking.MachineDuration;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum._500_ProductionReport_LabourDuration:
                case BxPPSDataSet.VVPDCPostingCodeEnum._501_ProductionReport_LabourDuration:
                case BxPPSDataSet.VVPDCPostingCodeEnum._401_ReportClockIn_Labour:
                    operationRow.CompletedQuantity += booking.CompletedQuantity;
                    operationRow.RejectedQuantity += booking.RejectedQuantity;
                    operationRow.BookedCompletedQuantity += booking.CompletedQuantity;
                    operationRow.BookedRejectedQuantity += booking.RejectedQuantity;
                    operationRow.BookedSetup += booking.MachineDuration;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum._310_ProductionReport_EndTime:
                case BxPPSDataSet.VVPDCPostingCodeEnum._311_ProductionReport_EndTime:
                case BxPPSDataSet.VVPDCPostingCodeEnum._690_FinalReport:
                    operationRow.BookedTeardown += booking.MachineDuration;
                    break;
            }
        }

        /// <summary>
        /// Applies the posting code to the allocation row. Unlike the operation, codes 500, 501 and
        /// 401 add only setup time and no quantities. The Machine* codes set OperationState, for
        /// example MachineClose to CLOSED, which then feeds the operation state recalculation.
        /// Codes not listed leave the row unchanged.
        /// </summary>
        private static void SetAllocationRowPropertiesByPostingCode(BxPPSDataSet.PDCBookingRow booking, BxPPSDataSet.ResourceAllocationRow allocRow)
        {
            switch (booking.PostingCode)
            {
                case BxPPSDataSet.VVPDCPostingCodeEnum._500_ProductionReport_LabourDuration:
                case BxPPSDataSet.VVPDCPostingCodeEnum._501_ProductionReport_LabourDuration:
                case BxPPSDataSet.VVPDCPostingCodeEnum._401_ReportClockIn_Labour:
                    allocRow.BookedSetup += booking.MachineDuration;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum._300_ProductionReportFinal_Machine:
                case BxPPSDataSet.VVPDCPostingCodeEnum._400_ReportFinal_Labour:
                    allocRow.BookedCompletedQuantity += booking.CompletedQuantity;
                    allocRow.BookedRejectedQuantity += booking.RejectedQuantity;
                    allocRow.BookedJob += booking.MachineDuration;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum._700_ProductionReport_Full:
                    allocRow.BookedJob += booking.MachineDuration;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum._310_ProductionReport_EndTime:
                case BxPPSDataSet.VVPDCPostingCodeEnum._311_ProductionReport_EndTime:
                case BxPPSDataSet.VVPDCPostingCodeEnum._690_FinalReport:
                    allocRow.BookedTeardown += booking.MachineDuration;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum.MachineWaitForUserConfirmation:
                    allocRow.OperationState = BxPPSDataSet.VVOperationResourceStateEnum.IN_SETUP;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum.MachineReady:
                    allocRow.OperationState = BxPPSDataSet.VVOperationResourceStateEnum.IN_JOB;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum.MachineFinished:
                    allocRow.OperationState = BxPPSDataSet.VVOperationResourceStateEnum.IN_TEARDOWN;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum.MachinePause:
                    allocRow.OperationState = BxPPSDataSet.VVOperationResourceStateEnum.PAUSED;
                    break;
                case BxPPSDataSet.VVPDCPostingCodeEnum.MachineClose:
                    allocRow.OperationState = BxPPSDataSet.VVOperationResourceStateEnum.CLOSED;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// A null message leaves result untouched. The first message becomes the result, and later
        /// ones are joined with "; ", so "A" then "B" gives "A; B".
        /// </summary>
        private void AppendResult(ref string result, string errorMessage)
        {
            if (errorMessage != null)
            {
                if (result == null)
                {
                    result = errorMessage;
                }
                else
                {
                    result = result + "; " + errorMessage;
                }
            }
        }

    }
}
