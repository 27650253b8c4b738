/*
 * Runs BxPPSBLLModule's stock transfer, issue, receipt, goods receipt and compensation jobs, each
 * test against its own TestDatabase, and reads the stored document tables back with SQL to check
 * them. Each test seeds rows through TestDatabase and the Ext, Mat and Prod helpers, builds
 * request tables with Transfer, Issue, Batches or Receipt, and calls one module method. It then
 * joins the values of each stored row into one colon-separated string, so a whole document is
 * checked in one assertion. The Jobs region checks the documents stored and the quantities booked.
 * The Rules region checks, through Throws and Count, that bad input throws a given message prefix
 * and stores nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BxPPSDataSets;
using Xunit;

namespace BxPPSBLLModules.Tests
{
    public class DocumentJobsTests
    {
        /// <summary>
        /// One fixed document date is passed to every module call; no test asserts on it.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2026, 12, 14);

        #region Jobs

        /// <summary>
        /// Transfers 3 MAT and 2 MAT2 for extension E1. The batch row names transfer line L1, so
        /// only the first document line (LineNum 0) gets batch B1. Each material's
        /// QuantityTransfered grows by its own line: PM1 from 1 to 4, PM2 from 0 to 2.
        /// </summary>
        [Fact]
        public void StockTransferByExtensionCode()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.Item("MAT", batches: true);
                db.Item("MAT2");
                Ext(db, "E1");
                Mat(db, "PM1", "E1", "MAT", "M1", transfered: 1);
                Mat(db, "PM2", "E1", "MAT2", "M2");
                BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable sb = Batches(("L1", "B1", false, 3m));
                string msg;

                int key = new BxPPSBLLModule(db.Session).StockTransfer(db.Session, Transfer(("L1", "MAT", 3m), ("L2", "MAT2", 2m)), sb,
                    "01", "S1", "E1", Date, "r2", "c", "j", true, out msg);

                Dictionary<string, object> doc = Docs(db, 67).Single();
                Assert.Equal(key, doc["DocEntry"]);
                Assert.Equal("S1", doc["CardCode"]);
                Assert.Equal("01", doc["FromWarehouse"]);
                Assert.Equal(new[] { "MAT:3:01", "MAT2:2:01" }, DocLines(db, key).Select(l => l["ItemCode"] + ":" + Num(l["Quantity"]) + ":" + l["FromWarehouseCode"]));
                Assert.Equal(new[] { "0:B1:3:False" }, SerialsBatches(db, key));
                Assert.Equal(4m, Qty(db, "QuantityTransfered", "PM1"));
                Assert.Equal(2m, Qty(db, "QuantityTransfered", "PM2"));
            }
        }

        [Fact]
        public void StockTransferByPurchaseOrderNumber()
        {
            using (TestDatabase db = new TestDatabase())
            {
                string msg;
                int key = new BxPPSBLLModule(db.Session).StockTransfer(db.Session, Transfer(("L1", "MAT", 1m)), Batches(("L1", "S1", true, 1m)),
                    "01", "S1", 500, Date, "r2", "c", "j", true, out msg, BxPPSDataSet.VVPDCTransactionTypeEnum.None);

                Assert.Equal(key, Docs(db, 67).Single()["DocEntry"]);
                Assert.Equal("MAT", DocLines(db, key).Single()["ItemCode"]);
                Assert.Equal(new[] { "0:S1:1:True" }, SerialsBatches(db, key));
                Assert.Equal("500", PuODocNum(db, key));
            }
        }

        [Fact]
        public void IssueForProductionWithoutExtensionCode()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder();
                db.Config("BXSERIES_IFP", "7");
                string msg;

                int key = new BxPPSBLLModule(db.Session).IssueForProduction(db.Session, Issue(("L1", 1, "M1", 4m)), null, 1, Date,
                    "r2", "c", "j", true, out msg, "01");

                Dictionary<string, object> doc = Docs(db, 60).Single();
                Assert.Equal(key, doc["DocEntry"]);
                Assert.Equal(7, doc["Series"]);
                Assert.Equal("r2", doc["Reference2"]);
                Assert.Equal(new[] { "202:1:1:4" }, BaseRefs(db, key));
                Assert.Null(PuODocNum(db, key));
            }
        }

        /// <summary>
        /// Two request lines for the same material M1 each become a document line. Both add to the
        /// one matching material row, so QuantityDelivered goes 1 + 4 + 2 = 7. The extension row
        /// supplies the "500" stored as the purchase order number.
        /// </summary>
        [Fact]
        public void IssueForProductionWithExtensionCode()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder(outsourced: true);
                db.Item("MAT");
                Ext(db, "E1");
                Mat(db, "PM1", "E1", "MAT", "M1", delivered: 1);
                string msg;

                int key = new BxPPSBLLModule(db.Session).IssueForProduction(db.Session, Issue(("L1", 1, "M1", 4m), ("L2", 1, "M1", 2m)), null, 1, Date,
                    "E1", "r2", "c", "j", true, out msg, "01");

                Assert.Equal(key, Docs(db, 60).Single()["DocEntry"]);
                Assert.Equal(new[] { "202:1:1:4", "202:1:1:2" }, BaseRefs(db, key));
                Assert.Equal("500", PuODocNum(db, key));
                Assert.Equal(7m, Qty(db, "QuantityDelivered", "PM1"));
            }
        }

        [Fact]
        public void GoodsReceiptPOCreate()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.Exec("INSERT INTO \"PurchaseOrders_Lines\" VALUES (30, 0, 'MAT')");
                string msg;

                new BxPPSBLLModule(db.Session).GoodsReceiptPOCreate(db.Session, "S1", 30, "MAT", 5, Date, "r2", "c", "j", "V1", true, out msg);

                Dictionary<string, object> doc = Docs(db, 20).Single();
                Assert.Equal("S1", doc["CardCode"]);
                Assert.Equal("V1", doc["NumAtCard"]);
                Assert.Equal(new[] { "22:30:0:5" }, BaseRefs(db, (int)doc["DocEntry"]));
            }
        }

        /// <summary>
        /// The line is only added to a detached table. The module must write all four quantities to
        /// the ProductionOrders_Lines row whose BxID is M1.
        /// </summary>
        [Fact]
        public void ProdOrderLineUpdateCompletedAndRejectedQuantities()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder();
                BxPPSDataSet.ProductionOrders_LinesDataTable table = new BxPPSDataSet.ProductionOrders_LinesDataTable();
                BxPPSDataSet.ProductionOrders_LinesRow line = (BxPPSDataSet.ProductionOrders_LinesRow)table.NewRow();
                line.BxID = "M1";
                line.CompletedQuantity = 3;
                line.RejectedQuantity = 1;
                line.CompletedOutsourcedQuantity = 2;
                line.RejectedOutsourcedQuantity = 0.5M;
                table.Rows.Add(line);

                new BxPPSBLLModule(db.Session).ProdOrderLineUpdateCompletedAndRejectedQuantities(db.Session, line);

                Dictionary<string, object> row = db.Rows("SELECT * FROM \"ProductionOrders_Lines\" WHERE \"BxID\" = 'M1'").Single();
                Assert.Equal(new[] { 3m, 1m, 2m, 0.5m }, new[] { "CompletedQuantity", "RejectedQuantity", "CompletedOutsourcedQuantity",
                    "RejectedOutsourcedQuantity" }.Select(c => (decimal)row[c]));
            }
        }

        /// <summary>
        /// The in-house receipt takes its series from BXSERIES_RFP (9). BaseLine stays empty, so
        /// the reference string is "202:1::5" with nothing between the last colons. The warehouse
        /// comes from the request line.
        /// </summary>
        [Fact]
        public void ReceiptFromProductionMainProductInHouse()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder();
                db.Config("BXSERIES_RFP", "9");
                string msg;

                new BxPPSBLLModule(db.Session).ReceiptFromProductionMainProductInHouse(db.Session, Receipt(1, 5m), null, Date, "r2", "c", "j",
                    true, out msg);

                Dictionary<string, object> doc = Docs(db, 59).Single();
                Assert.Equal(9, doc["Series"]);
                Assert.Equal(new[] { "202:1::5" }, BaseRefs(db, (int)doc["DocEntry"]));
                Assert.Equal("01", DocLines(db, (int)doc["DocEntry"]).Single()["WarehouseCode"]);
            }
        }

        /// <summary>
        /// A receipt of 4 must be followed by an issue of the secondary products, each at 4 times
        /// its line's per-unit quantity: BY 4 × 0.5 = 2 and BYC 4 × 0.05 = 0.2. F9, booked for
        /// order 9, must not appear even though that booking's DocNum is 1.
        /// </summary>
        [Fact]
        public void ReceiptFromProductionMainProductOutsourced()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder(outsourced: true);
                db.Line(1, "BP1", 2, "BY", -0.5M, BxPPSDataSet.VVBOMRowTypeEnum.Byproduct, BxPPSDataSet.VVMilestoneTypeEnum.Product);
                Ext(db, "E1");
                Prod(db, "P1", "E1", "BY", BxPPSDataSet.VVProductTypeEnum.SecondaryProduct, "BP1", "OP1");
                // BC1 is named only by a booking of order 1 (DocNum 1001); F9 by a booking of order 9 whose DocNum is 1.
                db.Line(1, "BC1", 3, "BYC", -0.05M, BxPPSDataSet.VVBOMRowTypeEnum.Byproduct, BxPPSDataSet.VVMilestoneTypeEnum.Product);
                db.Line(9, "F9", 1, "FOREIGN", -1, BxPPSDataSet.VVBOMRowTypeEnum.Byproduct, BxPPSDataSet.VVMilestoneTypeEnum.Product);
                db.Exec("INSERT INTO \"PDCBooking\" (\"Code\", \"ProductionOrderDocEntry\", \"ProductionOrderDocNum\") VALUES ('B1', 1, 1001), ('B9', 9, 1)");
                db.Exec("INSERT INTO \"PDCProductQuantities\" (\"Code\", \"BookingCode\", \"ProductType\", \"ProductionOrderProductLineID\") "
                    + "VALUES ('Q1', 'B1', 2, 'BC1'), ('Q9', 'B9', 2, 'F9')");
                string msg;

                new BxPPSBLLModule(db.Session).ReceiptFromProductionMainProductOutsourced(db.Session, Receipt(1, 4m), null, "E1", Date, "r2", "c",
                    "j", true, out msg);

                int receipt = (int)Docs(db, 59).Single()["DocEntry"];
                Assert.Equal(new[] { "202:1::4" }, BaseRefs(db, receipt));
                Assert.Equal("500", PuODocNum(db, receipt));
                Dictionary<string, object> issue = Docs(db, 60).Single();
                // The issue must be created after the receipt, so its DocEntry is the larger one.
                Assert.True((int)issue["DocEntry"] > receipt);
                // Sorted because the test does not fix which of the two lines comes first.
                Assert.Equal(new[] { "BY:2:01", "BYC:0.2:01" }, ItemLines(db, (int)issue["DocEntry"]).OrderBy(l => l));
            }
        }

        /// <summary>
        /// Compensation for 1001 with a quantity of 10 issues the secondary product BY at 10 × 0.5
        /// = 5. It writes 1001 as the issue's Reference2 and is expected to leave msg null.
        /// </summary>
        [Fact]
        public void CompensateStocksForPDCAndOutsourcedLines()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder(outsourced: true);
                db.Line(1, "BP1", 2, "BY", -0.5M, BxPPSDataSet.VVBOMRowTypeEnum.Byproduct, BxPPSDataSet.VVMilestoneTypeEnum.Product);
                Prod(db, "P1", "E1", "BY", BxPPSDataSet.VVProductTypeEnum.SecondaryProduct, "BP1", "OP1");
                string msg;

                new BxPPSBLLModule(db.Session).CompensateStocksForPDCAndOutsourcedLines(db.Session, 1001, 10m, out msg);

                Dictionary<string, object> issue = Docs(db, 60).Single();
                Assert.Equal("1001", issue["Reference2"]);
                Assert.Equal(new[] { "BY:5:01" }, ItemLines(db, (int)issue["DocEntry"]));
                Assert.Null(msg);
            }
        }

        #endregion

        #region Rules

        /// <summary>
        /// An extension code with no row (E2) must throw before anything is stored: no document is
        /// written, and PM1 keeps its QuantityTransfered of 1.
        /// </summary>
        [Fact]
        public void StockTransferUnknownExtensionThrowsAndStoresNothing()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.Item("MAT");
                Ext(db, "E1");
                Mat(db, "PM1", "E1", "MAT", "M1", transfered: 1);
                string msg;

                Throws("No purchase order line extension found", () => new BxPPSBLLModule(db.Session).StockTransfer(db.Session, Transfer(("L1", "MAT", 3m)), null,
                    "01", "S1", "E2", Date, "r2", "c", "j", true, out msg));

                Assert.Equal(0, Count(db));
                Assert.Equal(1m, Qty(db, "QuantityTransfered", "PM1"));
            }
        }

        /// <summary>
        /// The extension code holds a single quote and no batch rows are passed, so the batches
        /// come from the user query. The expected batch "E'101" is [%7] giving E'1 joined to [%10]
        /// giving 01, with [%5] giving the quantity 3. The quote therefore has to survive the
        /// placeholder substitution.
        /// </summary>
        [Fact]
        public void StockTransferGeneratesBatchesForQuotedExtensionCode()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.Item("MAT", batches: true);
                Ext(db, "E'1");
                Mat(db, "PM1", "E'1", "MAT", "M1");
                db.UserQuery("bxtc_pdc_serial_batch_materials", "SELECT [%7] || [%10], [%5]::numeric");
                string msg;

                int key = new BxPPSBLLModule(db.Session).StockTransfer(db.Session, Transfer(("L1", "MAT", 3m)), null,
                    "01", "S1", "E'1", Date, "r2", "c", "j", true, out msg);

                Assert.Equal(new[] { "0:E'101:3:False" }, SerialsBatches(db, key));
                Assert.Equal(3m, Qty(db, "QuantityTransfered", "PM1"));
            }
        }

        /// <summary>
        /// A zero and then a negative quantity is tried on the second line. The valid first line of
        /// 4 must not be booked either, so QuantityDelivered stays 0 and no document is stored.
        /// </summary>
        [Fact]
        public void IssueForProductionNonPositiveQuantityThrowsAndStoresNothing()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder(outsourced: true);
                db.Item("MAT");
                Ext(db, "E1");
                Mat(db, "PM1", "E1", "MAT", "M1");
                string msg;

                foreach (decimal quantity in new[] { 0m, -1m })
                {
                    Throws("Quantity must be greater than zero", () => new BxPPSBLLModule(db.Session).IssueForProduction(db.Session,
                        Issue(("L1", 1, "M1", 4m), ("L2", 1, "M1", quantity)), null, 1, Date, "E1", "r2", "c", "j", true, out msg, "01"));
                }

                Assert.Equal(0, Count(db));
                Assert.Equal(0m, Qty(db, "QuantityDelivered", "PM1"));
            }
        }

        /// <summary>
        /// Document lines keep the request order 3, 1, 2. With BXPERPINV N, the unit price is the
        /// tree quantity of the line's item: 1.25 for MAT3 and 2.5 for MAT. MAT2's only tree row is
        /// under X, so its price is empty. The distribution rule comes from the order line and is
        /// empty for M1.
        /// </summary>
        [Fact]
        public void IssueForProductionLinesPricesAndDistributionRules()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder();
                db.Line(1, "M2", 2, "MAT2", 1, BxPPSDataSet.VVBOMRowTypeEnum.Material, BxPPSDataSet.VVMilestoneTypeEnum.Material, "DR2");
                db.Line(1, "M3", 3, "MAT3", 1, BxPPSDataSet.VVBOMRowTypeEnum.Material, BxPPSDataSet.VVMilestoneTypeEnum.Material, "DR3");
                db.Exec("INSERT INTO \"ProductTrees_Lines\" VALUES ('FG', 'MAT', 2.5), ('FG', 'MAT3', 1.25), ('X', 'MAT2', 9)");
                db.Config("BXPERPINV", "N");
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
                string msg;

                int key = module.IssueForProduction(db.Session, Issue(("L1", 3, "M3", 1m), ("L2", 1, "M1", 2m), ("L3", 2, "M2", 3m)), null, 1,
                    Date, "r2", "c", "j", true, out msg, "01");

                Assert.Equal(new[] { "202:1:3:1", "202:1:1:2", "202:1:2:3" }, BaseRefs(db, key));
                Assert.Equal(new[] { "DR3:1.25", ":2.5", "DR2:" }, DocLines(db, key).Select(l => l["DistributionRule"] + ":" + Num(l["UnitPrice"])));

                // The same module instance is reused, so the second result shows that the setting
                // is read again after the change: the price is now null while the rule stays.
                db.Exec("UPDATE \"BXConfig\" SET \"Value\" = 'Y' WHERE \"Code\" = 'BXPERPINV'");
                key = module.IssueForProduction(db.Session, Issue(("L1", 3, "M3", 1m)), null, 1, Date, "r2", "c", "j", true, out msg, "01");

                Assert.Equal("DR3", DocLines(db, key).Single()["DistributionRule"]);
                Assert.Null(DocLines(db, key).Single()["UnitPrice"]);
            }
        }

        /// <summary>
        /// The material row for M1 under E1 must be unique. At first PM1 names line M9, so none
        /// matches; once PM2 and PM3 both name M1, two match. Neither call stores a document or
        /// delivers any quantity.
        /// </summary>
        [Fact]
        public void IssueForProductionMaterialRowMustBeUnique()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder(outsourced: true);
                db.Item("MAT");
                Ext(db, "E1");
                Mat(db, "PM1", "E1", "MAT", "M9");
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
                string msg;

                Throws("No purchase order line material found", () => module.IssueForProduction(db.Session, Issue(("L1", 1, "M1", 4m)), null, 1, Date,
                    "E1", "r2", "c", "j", true, out msg, "01"));
                Mat(db, "PM2", "E1", "MAT", "M1");
                Mat(db, "PM3", "E1", "MAT", "M1");
                Throws("More than one purchase order line material found", () => module.IssueForProduction(db.Session, Issue(("L1", 1, "M1", 4m)),
                    null, 1, Date, "E1", "r2", "c", "j", true, out msg, "01"));

                Assert.Equal(0, Count(db));
                Assert.Equal(0m, Qty(db, "QuantityDelivered", "PM2") + Qty(db, "QuantityDelivered", "PM3"));
            }
        }

        [Fact]
        public void IssueForProductionGeneratesBatchesFromUserQuery()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder(outsourced: true);
                db.Item("MAT", batches: true);
                Ext(db, "E1");
                Mat(db, "PM1", "E1", "MAT", "M1");
                db.UserQuery("bxtc_pdc_serial_batch_materials", "SELECT [%4] || [%10], [%5]::numeric - 1 UNION ALL SELECT [%2], 1");
                string msg;

                int key = new BxPPSBLLModule(db.Session).IssueForProduction(db.Session, Issue(("L1", 1, "M1", 4m)), null, 1, Date,
                    "E1", "r2", "c", "j", true, out msg, "01");

                Assert.Equal(new[] { "0:MAT01:3:False", "0:OP1:1:False" }, SerialsBatches(db, key));
            }
        }

        [Fact]
        public void GoodsReceiptPOLowestLineAndTextLines()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.Exec("INSERT INTO \"PurchaseOrders_Lines\" VALUES (30, 0, 'X'), (30, 2, 'MAT'), (30, 1, 'MAT'), (31, 0, 'MAT')");
                db.Exec("INSERT INTO \"PurchaseOrders_TextLines\" VALUES (30, 5, 'second'), (30, 2, 'first'), (31, 1, 'other')");
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
                string msg;

                module.GoodsReceiptPOCreate(db.Session, "S1", 30, "MAT", 5, Date, "r2", "c", "j", "V1", true, out msg);

                int key = (int)Docs(db, 20).Single()["DocEntry"];
                Assert.Equal(new[] { "22:30:1:5" }, BaseRefs(db, key));
                Assert.Equal(new[] { "0:first", "1:second" }, db.Rows("SELECT * FROM \"SBODocumentTextLines\" WHERE \"DocEntry\" = @p0 "
                    + "ORDER BY \"LineNum\"", key).Select(r => r["LineNum"] + ":" + r["LineText"]));

                // Item Y is on no line of order 30, so the call must throw and leave the earlier
                // document as the only one.
                Throws("No purchase order line found", () => module.GoodsReceiptPOCreate(db.Session, "S1", 30, "Y", 5, Date, "r2", "c", "j", "V1", true, out msg));
                Assert.Equal(1, Count(db));
            }
        }

        /// <summary>
        /// Two request lines (4 and 1) for an outsourced receipt must be refused before anything is
        /// stored.
        /// </summary>
        [Fact]
        public void ReceiptOutsourcedWithSeveralLinesThrows()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder(outsourced: true);
                Ext(db, "E1");
                string msg;

                Throws("Only one main product", () => new BxPPSBLLModule(db.Session).ReceiptFromProductionMainProductOutsourced(db.Session, Receipt(1, 4m, 1m), null,
                    "E1", Date, "r2", "c", "j", true, out msg));

                Assert.Equal(0, Count(db));
            }
        }

        /// <summary>
        /// From the booking for 1001, only the secondary product (type 2, BY) and the intermediate
        /// product (type 3, IP) are issued: 10 × 0.5 = 5 and 10 × 0.25 = 2.5. The main product M1
        /// (type 1) is not issued.
        /// </summary>
        [Fact]
        public void CompensateSecondaryAndIncompleteLinesOnly()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder(outsourced: true);
                db.ProductionOrder(2);
                db.Line(1, "BP1", 2, "BY", -0.5M, BxPPSDataSet.VVBOMRowTypeEnum.Byproduct, BxPPSDataSet.VVMilestoneTypeEnum.Product);
                db.Line(1, "IP1", 3, "IP", -0.25M, BxPPSDataSet.VVBOMRowTypeEnum.IntermediateProduct, BxPPSDataSet.VVMilestoneTypeEnum.Product);
                Prod(db, "P1", "E1", "BY", BxPPSDataSet.VVProductTypeEnum.SecondaryProduct, "BP1", "OP1");
                Prod(db, "P2", "E1", "FG", BxPPSDataSet.VVProductTypeEnum.MainProduct, "M1", "OP1");
                db.Exec("INSERT INTO \"PDCBooking\" (\"Code\", \"ProductionOrderDocEntry\", \"ProductionOrderDocNum\") VALUES ('B1', 1, 1001)");
                db.Exec("INSERT INTO \"PDCProductQuantities\" (\"Code\", \"BookingCode\", \"ProductType\", \"ProductionOrderProductLineID\") "
                    + "VALUES ('Q1', 'B1', 3, 'IP1'), ('Q2', 'B1', 2, 'BP1'), ('Q3', 'B1', 1, 'M1')");
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
                string msg;

                module.CompensateStocksForPDCAndOutsourcedLines(db.Session, 1001, 10m, out msg);

                Assert.Equal(new[] { "BY:5:01", "IP:2.5:01" }, ItemLines(db, (int)Docs(db, 60).Single()["DocEntry"]).OrderBy(s => s));

                // No booking names 1002, so this call is expected to add no document, and the
                // count stays at the one issue.
                module.CompensateStocksForPDCAndOutsourcedLines(db.Session, 1002, 10m, out msg);

                Assert.Equal(1, Count(db));
            }
        }

        #endregion

        #region Helpers

        private static void Ext(TestDatabase db, string code)
        {
            db.Exec("INSERT INTO \"PurchaseOrderLineExtension\" VALUES (@p0, @p0, 500, 'OP1')", code);
        }

        /// <summary>
        /// Values go in the table's column order: code twice, extension, item and production order
        /// line ID, then the transferred and delivered quantities, both 0 unless given.
        /// </summary>
        private static void Mat(TestDatabase db, string code, string ext, string item, string lineID, decimal transfered = 0, decimal delivered = 0)
        {
            db.Exec("INSERT INTO \"PurchaseOrderLineMaterials\" VALUES (@p0, @p0, @p1, @p2, @p3, @p4, @p5)", code, ext, item, lineID, transfered, delivered);
        }

        /// <summary>
        /// Same layout as Mat, with the product type stored as its enum's int value and the
        /// operation ID last.
        /// </summary>
        private static void Prod(TestDatabase db, string code, string ext, string item, BxPPSDataSet.VVProductTypeEnum type, string lineID, string operationID)
        {
            db.Exec("INSERT INTO \"PurchaseOrderLineProducts\" VALUES (@p0, @p0, @p1, @p2, @p3, @p4, @p5)", code, ext, item, (int)type, lineID, operationID);
        }

        /// <summary>
        /// Code and Name are both the line code, which batch rows name in
        /// StockTransferLineReqCodeTrans.
        /// </summary>
        private static BxPPSDataSet.StockTransferLineRequestDataTable Transfer(params (string code, string item, decimal qty)[] lines)
        {
            BxPPSDataSet.StockTransferLineRequestDataTable table = new BxPPSDataSet.StockTransferLineRequestDataTable();
            foreach ((string code, string item, decimal qty) in lines)
            {
                BxPPSDataSet.StockTransferLineRequestRow row = table.NewStockTransferLineRequestRow();
                row.Code = row.Name = code;
                row.ItemCodeTrans = item;
                row.QuantityTrans = qty;
                table.AddStockTransferLineRequestRow(row);
            }
            return table;
        }

        /// <summary>
        /// Every issue line gets warehouse 01; the tuple's docLine and lineID pick the production
        /// order line and its material line ID.
        /// </summary>
        private static BxPPSDataSet.IssueForProductionLineRequestDataTable Issue(params (string code, int docLine, string lineID, decimal qty)[] lines)
        {
            BxPPSDataSet.IssueForProductionLineRequestDataTable table = BxPPSDataSet.Me.NewIssueForProductionLineRequestDataTable();
            foreach ((string code, int docLine, string lineID, decimal qty) in lines)
            {
                BxPPSDataSet.IssueForProductionLineRequestRow row = table.NewIssueForProductionLineRequestRow();
                row.Code = row.Name = code;
                row.ProductionOrderDocLineTrans = docLine;
                row.ProductionOrderMaterialLineIDTrans = lineID;
                row.QuantityTrans = qty;
                row.WarehouseTrans = "01";
                table.AddIssueForProductionLineRequestRow(row);
            }
            return table;
        }

        /// <summary>
        /// Code and Name are both the batch or serial number; line is the code of the request line
        /// the entry belongs to.
        /// </summary>
        private static BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable Batches(params (string line, string no, bool serial, decimal qty)[] rows)
        {
            BxPPSDataSet.IssueReceiptLineSerialBatchRequestDataTable table = BxPPSDataSet.Me.NewIssueReceiptLineSerialBatchRequestDataTable();
            foreach ((string line, string no, bool serial, decimal qty) in rows)
            {
                BxPPSDataSet.IssueReceiptLineSerialBatchRequestRow row = table.NewIssueReceiptLineSerialBatchRequestRow();
                row.Code = row.Name = no;
                row.StockTransferLineReqCodeTrans = line;
                row.SerialBatchNoTrans = no;
                row.IsSerialNumberTrans = serial;
                row.QuantityTrans = qty;
                table.AddIssueReceiptLineSerialBatchRequestRow(row);
            }
            return table;
        }

        /// <summary>
        /// Codes run R0, R1 and so on, because table.Count is read before each row is added. The
        /// docEntry argument fills ProductionOrderDocNumTrans, and every line gets warehouse 01.
        /// </summary>
        private static BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable Receipt(int docEntry, params decimal[] quantities)
        {
            BxPPSDataSet.ReceiptFromProductionMainProductLineRequestDataTable table = BxPPSDataSet.Me.NewReceiptFromProductionMainProductLineRequestDataTable();
            foreach (decimal qty in quantities)
            {
                BxPPSDataSet.ReceiptFromProductionMainProductLineRequestRow row = table.NewReceiptFromProductionMainProductLineRequestRow();
                row.Code = row.Name = "R" + table.Count;
                row.ProductionOrderDocNumTrans = docEntry;
                row.WarehouseTrans = "01";
                row.QuantityTrans = qty;
                table.AddReceiptFromProductionMainProductLineRequestRow(row);
            }
            return table;
        }

        /// <summary>
        /// Checks the innermost exception, so a wrapped error still matches. It matches only by
        /// prefix, so the message may carry more text after it.
        /// </summary>
        private static void Throws(string message, Action action)
        {
            Exception e = Assert.ThrowsAny<Exception>(action);
            while (e.InnerException != null) e = e.InnerException;
            Assert.StartsWith(message, e.Message);
        }

        /// <summary>
        /// Ordered by DocEntry, so results follow creation order and Single or index checks are
        /// stable.
        /// </summary>
        private static List<Dictionary<string, object>> Docs(TestDatabase db, int objType)
        {
            return db.Rows("SELECT * FROM \"SBODocuments\" WHERE \"ObjType\" = @p0 ORDER BY \"DocEntry\"", objType);
        }

        /// <summary>
        /// A query on a table that does not exist yet would fail. When to_regclass gives NULL for
        /// SBODocuments, this reports 0 instead of running the count.
        /// </summary>
        private static long Count(TestDatabase db)
        {
            return (bool)db.Scalar("SELECT to_regclass('\"SBODocuments\"') IS NULL") ? 0 : (long)db.Scalar("SELECT count(*) FROM \"SBODocuments\"");
        }

        private static List<Dictionary<string, object>> DocLines(TestDatabase db, int docEntry)
        {
            return db.Rows("SELECT * FROM \"SBODocumentLines\" WHERE \"DocEntry\" = @p0 ORDER BY \"LineNum\"", docEntry);
        }

        /// <summary>
        /// Gives one string per line as BaseType:BaseEntry:BaseLine:Quantity; a null part prints as
        /// empty, as in "202:1::5".
        /// </summary>
        private static IEnumerable<string> BaseRefs(TestDatabase db, int docEntry)
        {
            return DocLines(db, docEntry).Select(l => l["BaseType"] + ":" + l["BaseEntry"] + ":" + l["BaseLine"] + ":" + Num(l["Quantity"]));
        }

        private static IEnumerable<string> ItemLines(TestDatabase db, int docEntry)
        {
            return DocLines(db, docEntry).Select(l => l["ItemCode"] + ":" + Num(l["Quantity"]) + ":" + l["WarehouseCode"]);
        }

        /// <summary>
        /// Ordered by line and then by number, so the entries of one line always compare in the
        /// same order.
        /// </summary>
        private static IEnumerable<string> SerialsBatches(TestDatabase db, int docEntry)
        {
            return db.Rows("SELECT * FROM \"SBODocumentSerialBatch\" WHERE \"DocEntry\" = @p0 ORDER BY \"LineNum\", \"Number\"", docEntry)
                .Select(r => r["LineNum"] + ":" + r["Number"] + ":" + Num(r["Quantity"]) + ":" + r["IsSerial"]);
        }

        /// <summary>
        /// Reads a document's OutsourcingPuODocNumber user field as text; the issue test without an
        /// extension code expects null here.
        /// </summary>
        private static string PuODocNum(TestDatabase db, int docEntry)
        {
            return (string)db.Scalar("SELECT \"Value\" FROM \"SBODocumentUserFields\" WHERE \"DocEntry\" = @p0 AND \"FieldName\" = 'OutsourcingPuODocNumber'", docEntry);
        }

        /// <summary>
        /// Reads one quantity column from the material row with the given Code; the tests read
        /// QuantityTransfered and QuantityDelivered.
        /// </summary>
        private static decimal Qty(TestDatabase db, string column, string code)
        {
            return (decimal)db.Scalar("SELECT \"" + column + "\" FROM \"PurchaseOrderLineMaterials\" WHERE \"Code\" = @p0", code);
        }

        /// <summary>
        /// Uses invariant culture, at most four decimals and no trailing zeros, so 0.20 gives "0.2"
        /// and 5.00 gives "5"; null gives an empty string.
        /// </summary>
        private static string Num(object value)
        {
            return value == null ? "" : ((decimal)value).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
