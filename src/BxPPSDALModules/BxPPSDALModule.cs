/*
 * Gives the production planning module typed reads and writes of its PostgreSQL tables and posts
 * its ERP stock documents through the DI API wrappers. Reads run on an ADO.NET transaction, either
 * through the transaction's QueryDataTable with a filter supplied by the caller or through the
 * private Query helper, which binds values as Npgsql parameters. Writes run on either the ADO.NET
 * or the DI transaction. Every document method builds a DI document on the DI transaction's
 * Company and passes it to AddDocument. It gives AddDocument a callback that fills one line per
 * request row and a predicate that picks that row's serial and batch numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BxDALforSBODIAPI;
using BxDALInterfaces;
using BxLibCore;
using BxPPSDataSets;
using BxPPSDataSets.DataObjects.BxPPSDataObjectSet;
using Npgsql;
using SAPbobsCOM;

namespace BxPPSDALModules
{
    /// <summary>
    /// The data access module of the production planning module: reads and writes of its tables
    /// in a given transaction, and the ERP documents it posts through the DI API.
    /// </summary>
    public class BxPPSDALModule : BxDALModuleBase
    {
        /// <summary>
        /// Name of the document user field that carries a goods receipt's bxID.
        /// GoodsReceiptPOCreate writes it and GoodsReceiptPOGetDocEntryForBxID matches on it, so
        /// both depend on this one value.
        /// </summary>
        private const string BxIDUserField = "BxID";

        public BxPPSDALModule(BxDBConnectionParams session) : base(session)
        {
        }

        #region Reads

        /// <summary>
        /// Asks for at most one row (the third argument is 1) and returns it, or null when nothing
        /// matches. When several rows match, orderBy decides which one is returned.
        /// </summary>
        public BxPPSDataSet.PurchaseOrderLineExtensionRow PurchaseOrderLineExtensionQuery(BxIADONETTransaction atx, string whereClause, string orderBy)
        {
            return atx.QueryDataTable<BxPPSDataSet.PurchaseOrderLineExtensionDataTable>(whereClause, orderBy, 1).FirstOrDefault();
        }

        /// <summary>
        /// Unlike the single-row reads, no row limit is passed, so every row matching whereClause
        /// is returned.
        /// </summary>
        public BxPPSDataSet.PurchaseOrderLineMaterialsDataTable PurchaseOrderLineMaterialsQuery(BxIADONETTransaction atx, string whereClause, string orderBy)
        {
            return atx.QueryDataTable<BxPPSDataSet.PurchaseOrderLineMaterialsDataTable>(whereClause, orderBy);
        }

        public BxPPSDataSet.PurchaseOrderLineProductsDataTable PurchaseOrderLineProductsQuery(BxIADONETTransaction atx, string whereClause)
        {
            return atx.QueryDataTable<BxPPSDataSet.PurchaseOrderLineProductsDataTable>(whereClause);
        }

        /// <summary>
        /// The product quantity rows of all bookings of the production order.
        /// </summary>
        public BxPPSDataSet.PDCProductQuantitiesDataTable PDCProductQuantitiesQueryForProdOrderDocNum(BxIADONETTransaction atx, int prodOrderDocNum)
        {
            // The column name is a fixed literal here. PDCProductQuantitiesQueryForBookings quotes
            // it as an identifier and binds the number as a parameter.
            return PDCProductQuantitiesQueryForBookings(atx, "ProductionOrderDocNum", prodOrderDocNum);
        }

        /// <summary>
        /// The product quantity rows of all bookings of the production order.
        /// </summary>
        public BxPPSDataSet.PDCProductQuantitiesDataTable PDCProductQuantitiesQueryForProdOrderDocEntry(BxIADONETTransaction atx, int prodOrderDocEntry)
        {
            return PDCProductQuantitiesQueryForBookings(atx, "ProductionOrderDocEntry", prodOrderDocEntry);
        }

        public BxPPSDataSet.PDCProductQuantitiesDataTable PDCProductQuantitiesQuery(BxIADONETTransaction atx, string whereClause)
        {
            return atx.QueryDataTable<BxPPSDataSet.PDCProductQuantitiesDataTable>(whereClause);
        }

        public BxPPSDataSet.PDCMaterialQuantitiesDataTable PDCMaterialQuantitiesQuery(BxIADONETTransaction atx, string whereClause)
        {
            return atx.QueryDataTable<BxPPSDataSet.PDCMaterialQuantitiesDataTable>(whereClause);
        }

        public BxPPSDataSet.PDCSerialBatchDataTable PDCSerialBatchQuery(BxIADONETTransaction atx, string whereClause)
        {
            return atx.QueryDataTable<BxPPSDataSet.PDCSerialBatchDataTable>(whereClause);
        }

        public BxPPSDataSet.ResourceAllocationDataTable ResourceAllocationQuery(BxIADONETTransaction atx, string whereClause)
        {
            return atx.QueryDataTable<BxPPSDataSet.ResourceAllocationDataTable>(whereClause);
        }

        public BxPPSDataSet.ResourceAllocationDataTable WorkCenterAllocationsQuery(BxIADONETTransaction atx, string whereClause)
        {
            return atx.QueryDataTable<BxPPSDataSet.ResourceAllocationDataTable>(whereClause);
        }

        public string ItemGetWIPInventoryAccount(BxIADONETTransaction atx, string itemCode, string warehouseCode)
        {
            // A null code is bound as DBNull, and an SQL equality with NULL matches no row, so a
            // null item or warehouse makes the method return null.
            BxPPSDataSet.ItemWarehousesRow row = Query<BxPPSDataSet.ItemWarehousesDataTable>(atx, "\"ItemCodeSBO\" = @item AND \"WarehouseCodeSBO\" = @warehouse",
                new NpgsqlParameter("item", (object)itemCode ?? DBNull.Value), new NpgsqlParameter("warehouse", (object)warehouseCode ?? DBNull.Value)).FirstOrDefault();
            // Null when no item/warehouse row exists; otherwise the stored WIP account, which may
            // itself be null.
            return row == null ? null : row.WIPAccountSBO;
        }

        /// <summary>
        /// The perpetual inventory state ("N" = standard costing), "" when it is not configured.
        /// </summary>
        public string GetPerpentualInventoryState(BxIADONETTransaction atx)
        {
            BxPPSDataSet.BXConfigRow row = atx.QueryDataTable<BxPPSDataSet.BXConfigDataTable>(ClauseEQ(BxPPSDataSet.Me.BXConfig.CodeColumn, "BXPERPINV")).FirstOrDefault();
            // A missing config row and a null value both become "", so callers can compare the
            // result without checking for null.
            return row == null || row.Value == null ? "" : row.Value;
        }

        public ProductionOrdersObjectRow ProdOrderQuery(BxIADONETTransaction atx, string whereClause, string orderBy)
        {
            // The cast requires the typed table to hold ProductionOrdersObjectRow rows; an empty
            // result stays null through the cast.
            return (ProductionOrdersObjectRow)atx.QueryDataTable<BxPPSDataSet.ProductionOrdersDataTable>(whereClause, orderBy, 1).FirstOrDefault();
        }

        /// <summary>
        /// The first matching line, with DocNumberTrans set to the document number of its order.
        /// </summary>
        public ProductionOrders_LinesObjectRow ProdOrderLineQuery(BxIADONETTransaction atx, string whereClause, string orderBy = null)
        {
            ProductionOrders_LinesObjectRow line = (ProductionOrders_LinesObjectRow)atx.QueryDataTable<BxPPSDataSet.ProductionOrders_LinesDataTable>(whereClause, orderBy, 1).FirstOrDefault();
            if (line == null) return null;
            // The line's DocEntry is matched against the header's AbsoluteEntrySBO to find the
            // order it belongs to.
            ProductionOrdersObjectRow order = ProdOrderQuery(atx, ClauseEQ(BxPPSDataSet.Me.ProductionOrders.AbsoluteEntrySBOColumn, line.DocEntry), null);
            if (order != null)
            {
                // If no header is found, DocNumberTrans stays unset and the line is still
                // returned.
                line.DocNumberTrans = order.DocumentNumberSBO;
                // AcceptChanges returns the row to Unchanged, so filling the transient number does
                // not make later change-based updates treat the line as edited.
                line.AcceptChanges();
            }
            return line;
        }

        public ProductionOrderOperationObjectList ProdOrderOperationsQuery(BxIADONETTransaction atx, string whereClause)
        {
            ProductionOrderOperationObjectList operations = new ProductionOrderOperationObjectList();
            // Rows are copied into the object list in the order the query returned them.
            operations.AddRange(atx.QueryDataTable<BxPPSDataSet.ProductionOrderOperationDataTable>(whereClause).Cast<ProductionOrderOperationObjectRow>());
            return operations;
        }

        #endregion

        #region Writes

        public void ProdOrderLineRowUpdateCompletedAndRejectedQuantities(BxIADONETTransaction atx, BxPPSDataSet.ProductionOrders_LinesRow poLine)
        {
            // Writes only the four quantity columns of the row with this BxID. Other edits on
            // poLine are not written, and its RowState is left as it was.
            using (NpgsqlCommand command = atx.CreateCommand("UPDATE \"ProductionOrders_Lines\" SET \"CompletedQuantity\" = @completed, \"RejectedQuantity\" = @rejected, "
                + "\"CompletedOutsourcedQuantity\" = @completedOutsourced, \"RejectedOutsourcedQuantity\" = @rejectedOutsourced WHERE \"BxID\" = @bxID"))
            {
                command.Parameters.AddWithValue("completed", poLine.CompletedQuantity);
                command.Parameters.AddWithValue("rejected", poLine.RejectedQuantity);
                command.Parameters.AddWithValue("completedOutsourced", poLine.CompletedOutsourcedQuantity);
                command.Parameters.AddWithValue("rejectedOutsourced", poLine.RejectedOutsourcedQuantity);
                command.Parameters.AddWithValue("bxID", poLine.BxID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the changed rows of the tables the lines belong to.
        /// </summary>
        public void ProdOrderLineUpdateCompletedAndRejectedQuantities(BxISBODITransaction stx, ProductionOrders_LinesObjectList lines)
        {
            // Distinct passes each owning table once, however many of the given lines it holds.
            // Because whole tables are passed, changed rows in them that are not in the list go
            // along as well.
            foreach (DataTable table in lines.Select(l => l.Table).Distinct()) stx.UpdateUserTable(table);
        }

        /// <summary>
        /// Writes one fixed config row, so that the DI transaction holds a lock from its start.
        /// </summary>
        public void DoDummyUpdateToAvoidConcurrencyProblemsForDI(BxISBODITransaction tx)
        {
            // An upsert on Code, so it succeeds whether or not the BXDUMMY row exists yet. The
            // recordset is disposed at once because no result is read from it.
            tx.GetRecordset("INSERT INTO \"BXConfig\" (\"Code\", \"Value\") VALUES ('BXDUMMY', '') ON CONFLICT (\"Code\") DO UPDATE SET \"Value\" = EXCLUDED.\"Value\"").Dispose();
        }

        #endregion

        #region ERP documents

        /// <summary>
        /// Posts a stock transfer from fromWarehouse to the supplier; returns its DocEntry, 0 when
        /// it could not be added.
        /// </summary>
        public int StockTransfer(BxIADONETTransaction atx, BxISBODITransaction tx, BxPPSDataSet.StockTransferLineRequestDataTable lines,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches, string fromWarehouse, string supplier, int puODocNum,
            DateTime docDate, string ref2, string comments, string journalMemo, bool throwExceptionOnError, out string errorMessage,
            BxPPSDataSet.VVPDCTransactionTypeEnum pdcTransactionType)
        {
            // The using block disposes the DI document once AddDocument returns, whether or not
            // Add succeeded.
            using (SBODIBOStockTransfer doc = new SBODIBOStockTransfer(CompanyOf(tx)))
            {
                doc.CardCode = supplier;
                doc.FromWarehouse = fromWarehouse;
                // Each request row becomes one line, and every line takes stock from
                // fromWarehouse. Serial and batch rows join a line when their
                // StockTransferLineReqCodeTrans equals the line's Code. docDate serves as both
                // document and tax date, and series 0 keeps the default numbering.
                return AddDocument(tx, doc, lines, line =>
                {
                    doc.Document_Lines_ItemCode = line.ItemCodeTrans;
                    doc.Document_Lines_Quantity = line.QuantityTrans.DecimalToDouble();
                    doc.Document_Lines_FromWarehouseCode = fromWarehouse;
                }, serialsBatches, (line, sb) => sb.StockTransferLineReqCodeTrans == line.Code,
                    puODocNum, docDate, docDate, ref2, comments, journalMemo, 0, throwExceptionOnError, out errorMessage);
            }
        }

        /// <summary>
        /// Adds to the current line of doc the serial and batch numbers of the issue line.
        /// </summary>
        public void AddSerialOrBatchNumbersToDocLine(BxPPSDataSet.IssueForProductionLineRequestRow lineRow, BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            SBODIBODocuments doc, BxISBODITransaction tx, bool flag, DateTime postingDate)
        {
            // Numbers go to whichever line is open on doc, so call this after that line's fields
            // are set and before the next Document_Lines_Add.
            AddSerialsBatchesToCurrentLine(doc, serialsBatches, sb => sb.IssueForProductionLineReqCodeTrans == lineRow.Code);
        }

        /// <summary>
        /// Posts a goods receipt for one purchase order line, tagged with bxID in the user field
        /// "BxID" so that GoodsReceiptPOGetDocEntryForBxID finds it.
        /// </summary>
        public void GoodsReceiptPOCreate(BxISBODITransaction tx, string supplierCode, int puOrderDocEntry, int puOrderLineNum, string itemCode,
            double quantity, string bxID, DateTime docDate, string ref2, string comments, string journalMemo, string vendorRefNo,
            bool throwExceptionOnError, ref string errorMessage)
        {
            using (SBODIBOPurchaseDeliveryNotes doc = new SBODIBOPurchaseDeliveryNotes(CompanyOf(tx)))
            {
                doc.CardCode = supplierCode;
                doc.NumAtCard = vendorRefNo;
                // The tag is set on the header before Add, so the stored receipt can later be
                // found by bxID.
                doc.Document_SetUserFieldValue(BxIDUserField, bxID);
                // A one-element array yields exactly one line, so AddDocument never calls
                // Document_Lines_Add here. The line is based on the given purchase order line. No
                // serial or batch rows are passed, and NULL_Int stands for the outsourcing number,
                // which AddDocument tests with IsEmpty before writing.
                AddDocument(tx, doc, new[] { quantity }, q =>
                {
                    doc.Document_Lines_BaseType = SBODIBODocuments.Document_Lines_BaseTypeEnum.PURCHASEORDER;
                    doc.Document_Lines_BaseEntry = puOrderDocEntry;
                    doc.Document_Lines_BaseLine = puOrderLineNum;
                    doc.Document_Lines_ItemCode = itemCode;
                    doc.Document_Lines_Quantity = q;
                }, null, null, BxCoreUtility.NULL_Int, docDate, docDate, ref2, comments, journalMemo, 0, throwExceptionOnError, out errorMessage);
            }
        }

        /// <summary>
        /// The DocEntry of the goods receipt PO tagged with bxID, -1 when there is none.
        /// </summary>
        public int GoodsReceiptPOGetDocEntryForBxID(BxISBODITransaction tx, string bxID)
        {
            // Joins document headers to their user fields and keeps purchase delivery notes whose
            // BxID field equals bxID. Each DataColumn here only supplies a column name to
            // ClauseEQ.
            string sql = "SELECT \"DocEntry\" FROM \"SBODocuments\" JOIN \"SBODocumentUserFields\" USING (\"DocEntry\") WHERE "
                + ClauseEQ(new DataColumn("ObjType"), (int)BoObjectTypes.oPurchaseDeliveryNotes) + " AND " + ClauseEQ(new DataColumn("FieldName"), BxIDUserField)
                + " AND " + ClauseEQ(new DataColumn("Value"), bxID);
            using (BxIRecordset records = tx.GetRecordset(sql))
            {
                // -1 when no receipt carries the tag; when several do, the first row returned
                // wins.
                return records.EoF ? -1 : records.GetFieldInt("DocEntry");
            }
        }

        public void GoodsReceiptPOTextLineCreate(BxISBODITransaction tx, int goodsReceiptDocEntry, int lineNum, string lineText)
        {
            using (SBODIBOPurchaseDeliveryNotes doc = new SBODIBOPurchaseDeliveryNotes(CompanyOf(tx)))
            {
                // Loads the existing receipt by DocEntry, adds the text line at lineNum and writes
                // the document back with Update.
                doc.GetByKey(goodsReceiptDocEntry);
                doc.Document_TextLines_Add(lineNum, lineText);
                doc.Update(true);
            }
        }

        public int GoodsIssue(BxISBODITransaction tx, BxPPSDataSet.GoodsIssueLineRequestDataTable lines, BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            DateTime docDate, string ref2, string comments, string journalMemo, bool throwExceptionOnError, out string errorMessage, int documentNumberingSeries)
        {
            // The out parameter is cleared first so that it can be passed on as ref. docDate is
            // then used as the posting date too.
            errorMessage = null;
            return GoodsIssue(tx, lines, serialsBatches, docDate, ref2, comments, journalMemo, throwExceptionOnError, ref errorMessage, docDate, documentNumberingSeries);
        }

        public int GoodsIssue(BxISBODITransaction tx, BxPPSDataSet.GoodsIssueLineRequestDataTable lines, BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            DateTime docDate, string ref2, string comments, string journalMemo, bool throwExceptionOnError, ref string errorMessage, DateTime postingDate, int documentNumberingSeries)
        {
            using (SBODIBOInventoryGenExit doc = new SBODIBOInventoryGenExit(CompanyOf(tx)))
            {
                // Serial and batch rows join a line by GoodsIssueLineReqCodeTrans. No outsourcing
                // number is passed (NULL_Int).
                return AddDocument(tx, doc, lines, line =>
                {
                    doc.Document_Lines_ItemCode = line.ItemCodeTrans;
                    doc.Document_Lines_Quantity = line.QuantityTrans.DecimalToDouble();
                    doc.Document_Lines_WarehouseCode = line.WarehouseTrans;
                    // The account is set only when the request gives one; otherwise the document's
                    // own account stays.
                    if (!line.AccountCodeTrans.IsEmpty()) doc.Document_Lines_AccountCode = line.AccountCodeTrans;
                }, serialsBatches, (line, sb) => sb.GoodsIssueLineReqCodeTrans == line.Code,
                    BxCoreUtility.NULL_Int, docDate, postingDate, ref2, comments, journalMemo, documentNumberingSeries, throwExceptionOnError, out errorMessage);
            }
        }

        public void ReceiptFromProductionMainProduct(BxISBODITransaction tx, BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable lines,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches, int puODocNum, DateTime docDate, string ref2, string comments,
            string journalMemo, bool throwExceptionOnError, ref string errorMessage, DateTime postingDate, int documentNumberingSeries)
        {
            using (SBODIBOInventoryGenEntry doc = new SBODIBOInventoryGenEntry(CompanyOf(tx)))
            {
                // Lines are based on a production order, with BaseEntry taking
                // ProductionOrderDocNumTrans. No item code is set: the line is tied to the order
                // through BaseType and BaseEntry. puODocNum is written to the outsourcing user
                // field when it is not empty.
                AddDocument(tx, doc, lines, line =>
                {
                    doc.Document_Lines_BaseType = SBODIBODocuments.Document_Lines_BaseTypeEnum.PRODUCTION;
                    doc.Document_Lines_BaseEntry = line.ProductionOrderDocNumTrans;
                    doc.Document_Lines_Quantity = line.QuantityTrans.DecimalToDouble();
                    doc.Document_Lines_WarehouseCode = line.WarehouseTrans;
                }, serialsBatches, (line, sb) => sb.ReceiveFromProductionLineReqCodeTrans == line.Code,
                    puODocNum, docDate, postingDate, ref2, comments, journalMemo, documentNumberingSeries, throwExceptionOnError, out errorMessage);
            }
        }

        public void ReceiptFromProductionByOrUfProduct(BxISBODITransaction tx, BxPPSDataSet.ReceiptFromProductionByOrUfProductLineRequestDataTable lines,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches, int puODocNum, DateTime docDate, string ref2, string comments,
            string journalMemo, bool throwExceptionOnError, ref string errorMessage, DateTime postingDate, int documentNumberingSeries)
        {
            using (SBODIBOInventoryGenEntry doc = new SBODIBOInventoryGenEntry(CompanyOf(tx)))
            {
                // These lines are not based on the order: item, warehouse and optional account and
                // price are set directly. A serial or batch row joins a line when either its
                // receive code or its issue code equals the line's Code.
                AddDocument(tx, doc, lines, line =>
                {
                    doc.Document_Lines_ItemCode = line.ProductCodeTrans;
                    doc.Document_Lines_Quantity = line.QuantityTrans.DecimalToDouble();
                    doc.Document_Lines_WarehouseCode = line.WarehouseTrans;
                    if (!line.AccountCodeTrans.IsEmpty()) doc.Document_Lines_AccountCode = line.AccountCodeTrans;
                    // The unit price is set only when given, so an empty price leaves the price
                    // the document would determine itself.
                    if (!line.UnitPriceTrans.IsEmpty()) doc.Document_Lines_UnitPrice = line.UnitPriceTrans.DecimalToDouble();
                }, serialsBatches, (line, sb) => sb.ReceiveFromProductionLineReqCodeTrans == line.Code || sb.IssueForProductionLineReqCodeTrans == line.Code,
                    puODocNum, docDate, postingDate, ref2, comments, journalMemo, documentNumberingSeries, throwExceptionOnError, out errorMessage);
            }
        }

        #endregion

        #region Helpers

        private static Company CompanyOf(BxISBODITransaction tx)
        {
            // Works only when tx is a BxSBODITransaction; any other implementation makes the cast
            // throw InvalidCastException.
            return ((BxSBODITransaction)tx).Company;
        }

        /// <summary>
        /// Fills one document line per request line in table order (a new document starts with one
        /// open line), each with the serial and batch rows that belong to it, sets the header and
        /// adds the document. Returns the new DocEntry, 0 when Add failed (errorMessage holds why).
        /// </summary>
        private static int AddDocument<TRow>(BxISBODITransaction tx, SBODIBODocuments doc, IEnumerable<TRow> lines, Action<TRow> setLine,
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches, Func<TRow, BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow, bool> belongsToLine,
            int puODocNum, DateTime docDate, DateTime postingDate, string ref2, string comments, string journalMemo, int series,
            bool throwExceptionOnError, out string errorMessage)
        {
            // A new document already has one open line, so Document_Lines_Add runs only before the
            // second and later rows. For example, 3 request rows give 2 Add calls. With no rows,
            // no line is filled, but the header is still set and Add is still attempted.
            bool firstLine = true;
            foreach (TRow line in lines)
            {
                if (!firstLine) doc.Document_Lines_Add();
                firstLine = false;
                setLine(line);
                // Runs while this line is still current, so its numbers cannot land on another
                // line.
                AddSerialsBatchesToCurrentLine(doc, serialsBatches, sb => belongsToLine(line, sb));
            }

            // Only a positive series replaces the default; 0 or a negative value keeps the
            // document's default numbering.
            if (series > 0) doc.Series = series;
            doc.DocDate = docDate;
            // The posting date supplied by the caller goes to TaxDate, and the header's DocDate
            // takes docDate.
            doc.TaxDate = postingDate;
            // Null leaves the document's default text, while an empty string is written as given.
            if (ref2 != null) doc.Reference2 = ref2;
            if (comments != null) doc.Comments = comments;
            if (journalMemo != null) doc.JournalMemo = journalMemo;
            // The outsourcing purchase order number goes to the user field named after the
            // GoodsIssue column's database name, for every document type posted here.
            if (!puODocNum.IsEmpty()) doc.Document_SetUserFieldValue(BxPPSDataSet.Me.GoodsIssue.OutsourcingPuODocNumberColumn.DBColumnName(), puODocNum);

            // Add returns null on success and the error text otherwise, as the next line's test
            // relies on.
            errorMessage = doc.Add(throwExceptionOnError);
            // GetNewObjectKey gives the key of the last object added on this Company. It is read
            // right after Add, before any other add can run.
            return errorMessage == null ? CompanyOf(tx).GetNewObjectKey().IntParse() : 0;
        }

        private static void AddSerialsBatchesToCurrentLine(SBODIBODocuments doc, BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable serialsBatches,
            Func<BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow, bool> belongsToLine)
        {
            // A null table means the document has no serial or batch numbers at all.
            if (serialsBatches == null) return;
            foreach (BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow sb in serialsBatches.Where(belongsToLine))
            {
                // IsSerialNumberTrans decides between the serial and the batch collection of the
                // current line; the quantity is converted to double for the DI API.
                if (sb.IsSerialNumberTrans) doc.Document_Lines_SerialNumbers_Add(sb.SerialBatchNoTrans, sb.QuantityTrans.DecimalToDouble());
                else doc.Document_Lines_BatchNumbers_Add(sb.SerialBatchNoTrans, sb.QuantityTrans.DecimalToDouble());
            }
        }

        /// <summary>
        /// Reads the rows of a typed table with a filter that takes its values as parameters.
        /// </summary>
        private static T Query<T>(BxIADONETTransaction atx, string whereClause, params NpgsqlParameter[] parameters) where T : DataTable, new()
        {
            T table = new T();
            // The select is built from the empty typed table's columns together with whereClause;
            // the filter's @ markers are bound below.
            using (NpgsqlCommand command = atx.CreateCommand(BxCoreUtility.SelectSQL(table, whereClause, null, 0)))
            {
                command.Parameters.AddRange(parameters);
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    // Column names are read once, so each row is mapped to the table by name
                    // rather than by position.
                    string[] names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                    while (reader.Read())
                    {
                        // A fresh array is made for each row because AddLoadedRow receives it.
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        BxCoreUtility.AddLoadedRow(table, names, values);
                    }
                }
            }
            // Loaded rows become Unchanged, so later change-based writes send only rows edited
            // after this read.
            table.AcceptChanges();
            return table;
        }

        private static BxPPSDataSet.PDCProductQuantitiesDataTable PDCProductQuantitiesQueryForBookings(BxIADONETTransaction atx, string bookingColumn, int value)
        {
            // Identifiers cannot be parameters, so the column name is quoted while the value stays
            // bound. For example, bookingColumn "ProductionOrderDocNum" with value 4711 returns
            // the quantity rows of every PDCBooking whose ProductionOrderDocNum is 4711.
            return Query<BxPPSDataSet.PDCProductQuantitiesDataTable>(atx, "\"BookingCode\" IN (SELECT \"Code\" FROM \"PDCBooking\" WHERE "
                + BxCoreUtility.QuoteIdentifier(bookingColumn) + " = @value)", new NpgsqlParameter("value", value));
        }

        #endregion
    }
}
