/*
 * Exercises the PDC booking workflow of BxPPSBLLModule against a TestDatabase. It covers quantity
 * generation from production order lines, creating and updating bookings with their material and
 * product rows, and posting them into documents. It also checks the effects on operations,
 * resource allocations, configuration and the stored error state. Each test builds its data
 * through the TestData extension methods, usually via Order, then calls the module and reads
 * tables back with raw SQL. The read-back helpers flatten rows into space-separated text through
 * N, so expectations compare strings such as "60  8  202 1 1", where doubled spaces mark null
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BxDALInterfaces;
using BxLibCore;
using BxPPSDALModules;
using BxPPSDataSets;
using Xunit;
using Mt = BxPPSDataSets.BxPPSDataSet.VVMilestoneTypeEnum;
using Pc = BxPPSDataSets.BxPPSDataSet.VVPDCPostingCodeEnum;
using Rs = BxPPSDataSets.BxPPSDataSet.VVOperationResourceStateEnum;

namespace BxPPSBLLModules.Tests
{
    public class PDCJobsTests
    {
        #region Jobs

        [Fact]
        public void GenerateQuantitiesForEndJob()
        {
            using (TestDatabase db = Order())
            {
                // An end job of 4 completed and 1 rejected: material line M1 has base quantity 2,
                // so MAT gets (4 + 1) * 2 = 10, and the main product FG (type 1) is counted with 4
                // completed and 1 rejected on line PO1.
                Assert.Equal(new[] { "-1 MAT 10 M1", "-1 FG 1 4 1 PO1" }, Generate(db, TestData.Booking(Pc.EndJob, 4, 1)));
            }
        }

        [Fact]
        public void AddStartJobIfNeededStoresOneStartJob()
        {
            using (TestDatabase db = Order())
            {
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
                // The first call finds no start job, so it stores one; the second call, for a
                // break, must not add another, as Assert.Single then proves.
                module.PDCBookingAddStartJobIfNeeded(db.Session, TestData.Booking(Pc.EndJob, 4), false);
                module.PDCBookingAddStartJobIfNeeded(db.Session, TestData.Booking(Pc.StartBreak), false);

                Dictionary<string, object> start = Assert.Single(Bookings(db));
                // Posting code 1 with process state 0, and no documents exist, because false was
                // passed as the last argument.
                Assert.Equal(new object[] { 1, 0 }, new[] { start["PostingCode"], start["InventoryProcessState"] });
                // The start job uses the whole planned quantity: 10 planned times base quantity 2
                // gives 20.
                Assert.Equal(20M, db.Scalar("SELECT \"UsedQuantity\" FROM \"PDCMaterialQuantities\" WHERE \"BookingCode\" = @p0", start["Code"]));
                Assert.Empty(Documents(db));
            }
        }

        [Fact]
        public void ProcessPostsBookingAndUpdatesProductLine()
        {
            using (TestDatabase db = Order())
            {
                // Adds a byproduct line BY with base quantity -0.5 on order 1; the product row
                // added below books 2 of it against line B1.
                db.Line(1, "B1", 2, "BY", -0.5M, BxPPSDataSet.VVBOMRowTypeEnum.Byproduct, Mt.None);
                db.Item("BY", avgStdPrice: 3);
                BxPPSDataSet.PDCProductQuantitiesDataTable products = Products(4);
                AddProduct(products, "BY", 2, "B1", BxPPSDataSet.VVProductTypeEnum.Byproduct);

                // Stores the booking with 8 MAT used and 4 FG plus 2 BY completed, then processes
                // it.
                Assert.True(Post(db, TestData.Booking(Pc.EndJob, 4), Materials(8), products, out string message), message);

                Assert.Null(message);
                // Each entry is object type, item code, quantity, warehouse, base type, base entry
                // and base line; blank fields are nulls.
                Assert.Equal(new[] { "59  4 01 202 1 ", "59 BY 2 01   ", "60  8  202 1 1", "60 BY 2 01   " }, Documents(db));
                // The BY product row raised the completed quantity of its order line B1 to 2.
                Assert.Equal(2M, db.Scalar("SELECT \"CompletedQuantity\" FROM \"ProductionOrders_Lines\" WHERE \"BxID\" = 'B1'"));
                // State 1 is what a successful posting leaves on the stored booking.
                Assert.Equal(1, Bookings(db)[0]["InventoryProcessState"]);
            }
        }

        [Fact]
        public void CreateAndProcessPostsStartJobThenEndJob()
        {
            using (TestDatabase db = Order())
            {
                // The end job is stored and processed together with a start job generated for it,
                // since none exists yet.
                bool ok = new BxPPSBLLModule(db.Session).PDCBookingCreateAndProcess(db.Session, TestData.Booking(Pc.EndJob, 4), null,
                    Materials(8), Products(4), out string message, out string code);

                Assert.True(ok, message);
                // Ordered by posting code: the start job (1), then the end job (3), both in state
                // 1.
                Assert.Equal(new[] { "1 1", "3 1" }, Bookings(db).Select(b => b["PostingCode"] + " " + b["InventoryProcessState"]));
                // The returned code belongs to the end job, not to the generated start job.
                Assert.Equal(code, Bookings(db)[1]["Code"]);
                // The start job's document for 20 MAT comes before the end job's two documents.
                Assert.Equal(new[] { "60  20  202 1 1", "59  4 01 202 1 ", "60  8  202 1 1" }, Documents(db));
            }
        }

        [Fact]
        public void CreateAndUpdateStoreBookingAndRows()
        {
            using (TestDatabase db = Order())
            {
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
                BxPPSDataSet.PDCBookingRow booking = TestData.Booking(Pc.EndJob, 4);
                BxPPSDataSet.PDCMaterialQuantitiesDataTable materials = Materials(8);
                // Returns the real code that replaced the temporary -1; the last argument sets
                // extra booking columns by name, here OperationCode.
                string code = module.PDCBookingCreate(db.Session, booking, null, materials, null, null,
                    new BxDictionary<string, object> { { "OperationCode", "OC" } });

                // Row also checks that there is exactly one booking and one material row, both
                // keyed by the returned code.
                Assert.Equal(new object[] { code, "OC", 4M }, Row(db, "PDCBooking", "\"OperationCode\", \"CompletedQuantity\""));
                Assert.Equal(new object[] { code, 8M }, Row(db, "PDCMaterialQuantities", "\"UsedQuantity\""));

                booking.CompletedQuantity = 5;
                materials[0].UsedQuantity = 9;
                // Update rewrites the existing rows in place and also stores the product table
                // that Create did not get.
                module.PDCBookingUpdate(db.Session, booking, null, materials, Products(4), null,
                    new BxDictionary<string, object> { { "OperationCode", "OD" } });

                Assert.Equal(new object[] { code, "OD", 5M }, Row(db, "PDCBooking", "\"OperationCode\", \"CompletedQuantity\""));
                Assert.Equal(new object[] { code, 9M }, Row(db, "PDCMaterialQuantities", "\"UsedQuantity\""));
                Assert.Equal(new object[] { code, "FG" }, Row(db, "PDCProductQuantities", "\"ProductCode\""));
            }
        }

        [Fact]
        public void QualityAssuranceJournalAddStoresHeadAndLines()
        {
            using (TestDatabase db = new TestDatabase())
            {
                BxPPSDataSet.QualityAssuranceJournalHeadDataTable head = new BxPPSDataSet.QualityAssuranceJournalHeadDataTable();
                // Head and lines carry temporary codes; both lines point to the head through its
                // temporary code -1.
                head.Rows.Add("-1", "-1");
                BxPPSDataSet.QualityAssuranceJournalDataTable lines = new BxPPSDataSet.QualityAssuranceJournalDataTable();
                lines.Rows.Add("-1", "-1", "-1");
                lines.Rows.Add("-2", "-2", "-1");

                new BxPPSBLLModule(db.Session).QualityAssuranceJournalAdd(db.Session, head, lines);

                // Codes are stored as text, so they are parsed here and sorted numerically in the
                // query below.
                int headCode = int.Parse((string)db.Scalar("SELECT \"Code\" FROM \"QualityAssuranceJournalHead\""));
                // Lines get the next two codes after the head and are relinked to its real code.
                // With head code 5 the expectation is "6 5" and "7 5", because the ints are added
                // before being joined to text.
                Assert.Equal(new[] { headCode + 1 + " " + headCode, headCode + 2 + " " + headCode },
                    db.Rows("SELECT \"Code\", \"QAJournalHeadCode\" FROM \"QualityAssuranceJournal\" ORDER BY \"Code\"::int").Select(r => string.Join(" ", r.Values)));
            }
        }

        [Fact]
        public void OperationParametersAreStoredAndReadByBooking()
        {
            using (TestDatabase db = new TestDatabase())
            {
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
                BxPPSDataSet.PDCOperationParametersDataTable table = new BxPPSDataSet.PDCOperationParametersDataTable();
                // P1 belongs to booking B1, and P2 to booking B2.
                table.Rows.Add("P1", "a", "B1");
                table.Rows.Add("P2", "b", "B2");
                module.PDCOperationParametersCreateOrUpdate(db.Session, table);
                table[0].Name = "c";
                // Saving P1 a second time with a new name must update it, not add a second P1.
                module.PDCOperationParametersCreateOrUpdate(db.Session, table);

                Assert.Equal("P1 c", string.Join(";", module.PDCOperationParametersGetByPDCBooking(db.Session, "B1").Select(r => r.Code + " " + r.Name)));
                // B3 has no parameters and adds nothing; sorting makes the check independent of
                // the order of results.
                Assert.Equal(new[] { "P1", "P2" }, module.PDCOperationParametersGetByPDCBookings(db.Session, new List<string> { "B1", "B2", "B3" })
                    .Select(r => r.Code).OrderBy(c => c));
            }
        }

        [Fact]
        public void MarkRunningStatusStoresServerDateAndTime()
        {
            using (TestDatabase db = new TestDatabase())
            {
                // A preset row means the call must overwrite an existing value rather than insert
                // one.
                db.Config("BXPPRCDT", "19990101");
                // Reads the server's local time as "YYYYMMDD HMM", with minutes folded in as hour
                // * 100 + minute, so 9:07 becomes 907.
                string sql = "SELECT to_char(t, 'YYYYMMDD') || ' ' || (EXTRACT(HOUR FROM t) * 100 + EXTRACT(MINUTE FROM t))::int "
                    + "FROM (SELECT LOCALTIMESTAMP AS t) s";
                string before = (string)db.Scalar(sql);

                new BxPPSBLLModule(db.Session).PDCProcessorMarkRunningStatus(db.Session);

                string stored = db.Scalar("SELECT \"Value\" FROM \"BXConfig\" WHERE \"Code\" = 'BXPPRCDT'") + " "
                    + db.Scalar("SELECT \"Value\" FROM \"BXConfig\" WHERE \"Code\" = 'BXPPRCTM'");
                // Reading the clock both before and after the call lets the test pass when a
                // minute boundary falls in between.
                Assert.Contains(stored, new[] { before, (string)db.Scalar(sql) });
            }
        }

        #endregion

        #region Rules

        [Fact]
        public void GenerateQuantitiesFormulas()
        {
            using (TestDatabase db = new TestDatabase())
            {
                // Order 1 uses a Material main milestone; order 2 is outsourced and keeps the
                // Product main milestone.
                db.ProductionOrder(mainMilestone: Mt.Material);
                db.ProductionOrder(2, true);
                db.Line(1, "B1", 2, "BY", -0.5M, BxPPSDataSet.VVBOMRowTypeEnum.Byproduct, Mt.None);
                db.Line(2, "B2", 2, "BY", -0.5M, BxPPSDataSet.VVBOMRowTypeEnum.IntermediateProduct, Mt.None);
                BxPPSDataSet.PDCBookingRow start = TestData.Booking(Pc.StartJob, 4, 1);
                BxPPSDataSet.PDCBookingRow end = TestData.Booking(Pc.EndJob, 4, 1);
                // The third booking is on order 2, with 3 completed and 1 rejected.
                BxPPSDataSet.PDCBookingRow outsourced = TestData.Booking(Pc.EndJob, 3, 1, 2);
                start.Code = "S";
                end.Code = "E";
                outsourced.Code = "O";

                // MAT: S uses the planned 10 * 2 = 20, E uses (4 + 1) * 2 = 10, and O uses (3 + 1)
                // * 2 = 8. BY at -0.5 gives S 10 * 0.5 = 5, E 2 and 0.5, and O 1.5 and 0.5, as
                // type 3 for the intermediate line. With the Material main milestone, FG of order
                // 1 is counted on the start job at 10 and not on the end job, while order 2 counts
                // FG 3 and 1 on its end job.
                Assert.Equal(new[] { "S MAT 20 M1", "E MAT 10 M1", "O MAT 8 M2",
                    "S BY 2 5 0 B1", "S FG 1 10 0 PO1", "E BY 2 2 0.5 B1", "O BY 3 1.5 0.5 B2", "O FG 1 3 1 PO2" },
                    Generate(db, start, end, outsourced));
            }
        }

        [Fact]
        public void SerialBatchSplitMustAddUpExactly()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder();
                // MAT is batch managed, so its used quantity has to be split over batches.
                db.Item("MAT", batches: true);
                db.Item("FG");
                // The split query returns batches B1 3 and B2 4, which total 7 against the 8 used.
                db.UserQuery("bxtc_pdc_serial_batch_materials", "SELECT 'B1', 3 UNION ALL SELECT 'B2', 4");
                BxPPSDataSet.PDCBookingRow booking = TestData.Booking(Pc.EndJob, 4);

                // Posting fails on the mismatch: state 2, no documents and no stored batch rows.
                Assert.False(Post(db, booking, Materials(8), Products(4), out string message));
                Assert.Contains("material MAT add up to 7", message);
                Assert.Equal(2, Bookings(db)[0]["InventoryProcessState"]);
                Assert.Empty(Documents(db));
                Assert.Equal(0L, db.Scalar("SELECT count(*) FROM \"PDCSerialBatch\""));

                // Doubled quotes escape the inner literals. The second batch becomes the
                // placeholder value minus 3, which gives 5 here, so 3 + 5 matches the 8 used.
                db.Exec("UPDATE \"UserQuery\" SET \"QueryText\" = 'SELECT ''B1'', 3 UNION ALL SELECT ''B2'', [%5]::numeric - 3'");
                // Processes the already stored booking again, now with the corrected split.
                Assert.True(new BxPPSBLLModule(db.Session).PDCBookingProcess(db.Session, booking, out message), message);
                Assert.Equal(new[] { "B1 3", "B2 5" }, db.Rows("SELECT \"Number\", \"Quantity\" FROM \"SBODocumentSerialBatch\" ORDER BY 1")
                    .Select(r => r["Number"] + " " + N(r["Quantity"])));
            }
        }

        [Fact]
        public void StartJobIsDatedBackAndProcessed()
        {
            using (TestDatabase db = Order())
            {
                // Passing true has the start job processed at once, so its document for 20 MAT
                // exists.
                new BxPPSBLLModule(db.Session).PDCBookingAddStartJobIfNeeded(db.Session, TestData.Booking(Pc.EndJob, 4), true);

                Dictionary<string, object> start = Assert.Single(Bookings(db));
                // The start job keeps the booking's date but is stored at 1002, earlier than the
                // booking's 10:05, and is processed.
                Assert.Equal(new object[] { new DateTime(2026, 12, 14), 1002, 1 }, new[] { start["PostingDate"], start["PostingTime"], start["InventoryProcessState"] });
                Assert.Equal(new[] { "60  20  202 1 1" }, Documents(db));
            }
        }

        [Fact]
        public void PostingCodesAndAllocationsSetOperationState()
        {
            using (TestDatabase db = Order())
            {
                // Posting code 300 books 4 completed, 1 rejected and the machine duration 125.7 on
                // both the operation and allocation RA1. Operation fields are state, quantities,
                // booked quantities and booked job; allocation fields are state, booked quantities
                // and booked job.
                Assert.True(Post(db, TestData.Booking(Pc._300_ProductionReportFinal_Machine, 4, 1), null, null, out string message), message);
                Assert.Equal("0 4 1 4 1 125.7", Operation(db));
                Assert.Equal("0 4 1 125.7", Allocations(db));

                // MachinePause changes only the states: the operation goes to 1 and the allocation
                // to 4.
                Assert.True(Post(db, TestData.Booking(Pc.MachinePause), null, null, out message), message);
                Assert.Equal("1 4 1 4 1 125.7", Operation(db));
                Assert.Equal("4 4 1 125.7", Allocations(db));

                // Adds a second allocation RA2 on the same operation, inserted closed, which reads
                // back as 5.
                db.Allocation("RA2", "OP1", Rs.CLOSED);
                Assert.True(Post(db, TestData.Booking(Pc.MachineReady), null, null, out message), message);
                Assert.Equal("1 4 1 4 1 125.7", Operation(db));
                // MachineReady moves RA1 to 2 and leaves the closed RA2 at 5 with zero quantities.
                Assert.Equal("2 4 1 125.7;5 0 0 0", Allocations(db));

                // MachineClose moves the operation to 2 and RA1 to 5.
                Assert.True(Post(db, TestData.Booking(Pc.MachineClose), null, null, out message), message);
                Assert.Equal("2 4 1 4 1 125.7", Operation(db));
                Assert.Equal("5 4 1 125.7;5 0 0 0", Allocations(db));
            }
        }

        [Fact]
        public void DoneBookingIsNotPostedAgain()
        {
            using (TestDatabase db = Order())
            {
                BxPPSDataSet.PDCBookingRow booking = TestData.Booking(Pc.EndJob, 4);
                Assert.True(Post(db, booking, Materials(8), Products(4), out string message), message);

                // The in-memory row is reset to Open, yet processing again posts nothing: there
                // are still two documents and the stored state stays 1.
                booking.InventoryProcessState = BxPPSDataSet.VVPDCProcessStateEnum.Open;
                Assert.True(new BxPPSBLLModule(db.Session).PDCBookingProcess(db.Session, booking, out message), message);

                Assert.Equal(2, Documents(db).Length);
                Assert.Equal(1, Bookings(db)[0]["InventoryProcessState"]);
            }
        }

        [Fact]
        public void NonApprovedBookingIsLeftAlone()
        {
            using (TestDatabase db = Order())
            {
                BxPPSDataSet.PDCBookingRow booking = TestData.Booking(Pc.EndJob, 4);
                // A booking that needs approval is stored but not posted.
                booking.NeedsApproval = true;

                // Processing returns false without a message and leaves all three process fields
                // null.
                Assert.False(Post(db, booking, Materials(8), Products(4), out string message));

                Assert.Null(message);
                Assert.Empty(Documents(db));
                Dictionary<string, object> stored = Bookings(db)[0];
                Assert.Equal(new object[] { null, null, null }, new[] { stored["InventoryProcessState"], stored["InventoryProcessError"], stored["InventoryProcessRetryNumber"] });
            }
        }

        [Fact]
        public void ValidationQueriesStopThePosting()
        {
            using (TestDatabase db = Order())
            {
                // The before query yields a message only for posting code 300; the expected
                // message shows that [%9] resolves to the booking code here.
                db.UserQuery("bxtc_pdc_validate_before", "SELECT 'no ' || [%9] WHERE [%3] = '300'");
                BxPPSDataSet.PDCBookingRow booking = TestData.Booking(Pc._300_ProductionReportFinal_Machine, 4);
                // Captures the operation before any posting, so the test can show that the second
                // failure leaves it unchanged.
                string operation = Operation(db);

                Assert.False(Post(db, booking, Materials(8), Products(4), out string message));
                Assert.Equal("PDC user validation SQL: no " + booking.Code, message);
                // The failure stores state 2, the message and retry count 1.
                Assert.Equal(new object[] { 2, message, 1 }, Error(db));
                Assert.Empty(Documents(db));

                db.Exec("DELETE FROM \"UserQuery\"");
                // The after query sees the 2 documents the posting had just made, and its message
                // fails the posting.
                db.UserQuery("bxtc_pdc_validate_after", "SELECT 'docs ' || count(*) FROM \"SBODocuments\"");
                Assert.False(new BxPPSBLLModule(db.Session).PDCBookingProcess(db.Session, booking, out message));
                Assert.Equal("PDC user validation SQL: docs 2", message);
                Assert.Equal(new object[] { 2, message, 2 }, Error(db));
                // Those two documents are gone afterwards and the operation is as it was before,
                // so the whole posting is undone; the retry count has risen to 2.
                Assert.Empty(Documents(db));
                Assert.Equal(operation, Operation(db));
            }
        }

        [Fact]
        public void FailedPostingStoresErrorAndCountsRetries()
        {
            using (TestDatabase db = Order())
            {
                // Order 2 exists so that material line M2 belongs to another order, DocNum 1002.
                db.ProductionOrder(2);
                BxPPSDataSet.PDCBookingRow booking = TestData.Booking(Pc.EndJob, 4);
                BxPPSDataSet.PDCMaterialQuantitiesDataTable materials = Materials(8);
                // Points the material at order 2's line while the booking stays on order 1.
                materials[0].ProductionOrderMaterialLineID = "M2";

                Assert.False(Post(db, booking, materials, null, out string message));
                Assert.Contains("belongs to production order 1002", message);
                Assert.Equal(new object[] { 2, message, 1 }, Error(db));

                Assert.False(new BxPPSBLLModule(db.Session).PDCBookingProcess(db.Session, booking, out message));
                Assert.Equal(new object[] { 2, message, 2 }, Error(db));
                Assert.Empty(Documents(db));
            }
        }

        [Fact]
        public void MaterialComingBackIsReceivedWithItsBatch()
        {
            using (TestDatabase db = new TestDatabase())
            {
                db.ProductionOrder();
                db.Item("MAT", batches: true);
                db.Item("FG");
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
                BxPPSDataSet.PDCBookingRow booking = TestData.Booking(Pc.EndJob, 4);
                BxPPSDataSet.PDCSerialBatchDataTable batches = BxPPSDataSet.Me.NewPDCSerialBatchDataTable();
                // Adds one batch row for MAT: batch RZ-BACK with quantity 0.5.
                batches.Rows.Add("-1", "-1", null, "MAT", "RZ-BACK", 0.5M, true, false, false, "OP1", "WC1");
                // Creates the booking with a negative used quantity of -0.5 for MAT.
                module.PDCBookingCreate(db.Session, booking, batches, Materials(-0.5M), Products(4), null, null);

                Assert.True(module.PDCBookingProcess(db.Session, booking, out string message), message);
                // The negative use appears as a single document line of 0.5 MAT carrying batch
                // RZ-BACK with 0.5.
                Assert.Equal(new[] { "59 MAT 0.5 RZ-BACK 0.5" }, Join(db.Rows("SELECT d.\"ObjType\", l.\"ItemCode\", l.\"Quantity\", s.\"Number\", "
                    + "s.\"Quantity\" AS \"BatchQuantity\" FROM \"SBODocumentSerialBatch\" s JOIN \"SBODocumentLines\" l USING (\"DocEntry\", \"LineNum\") "
                    + "JOIN \"SBODocuments\" d USING (\"DocEntry\")")).Split(';'));
            }
        }

        [Fact]
        public void BookingsOfOneTableAreCreatedOneByOne()
        {
            using (TestDatabase db = Order())
            {
                // Booking gives each row its own table, so the second row is imported into the
                // first row's table; the temporary codes -5 and -6 keep the two rows apart.
                BxPPSDataSet.PDCBookingRow first = TestData.Booking(Pc.EndJob, 1), second = TestData.Booking(Pc.EndJob, 2);
                first.Code = "-5";
                second.Code = "-6";
                BxPPSDataSet.PDCBookingDataTable table = (BxPPSDataSet.PDCBookingDataTable)first.Table;
                table.ImportRow(second);
                BxPPSBLLModule module = new BxPPSBLLModule(db.Session);

                // Creates each row with a separate call, over a snapshot of the table's rows.
                string[] codes = table.ToArray().Select(b => module.PDCBookingCreate(db.Session, b, null, null, null, null, null)).ToArray();

                // Sorting by completed quantity pairs each returned code with its own row, and no
                // code remains temporary.
                Assert.Equal(codes[0] + " 1;" + codes[1] + " 2",
                    Join(db.Rows("SELECT \"Code\", \"CompletedQuantity\" FROM \"PDCBooking\" ORDER BY \"CompletedQuantity\"")));
                Assert.DoesNotContain(codes, c => c.StartsWith("-"));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds production order 1 with items MAT and FG and allocation RA1 (state NEW) on
        /// operation OP1; most tests start from this.
        /// </summary>
        private static TestDatabase Order()
        {
            TestDatabase db = new TestDatabase();
            db.ProductionOrder();
            db.Item("MAT");
            db.Item("FG");
            db.Allocation("RA1", "OP1");
            return db;
        }

        /// <summary>
        /// Creates the booking with the given rows, then processes it with the same module,
        /// returning the process result and message.
        /// </summary>
        private static bool Post(TestDatabase db, BxPPSDataSet.PDCBookingRow booking, BxPPSDataSet.PDCMaterialQuantitiesDataTable materials,
            BxPPSDataSet.PDCProductQuantitiesDataTable products, out string message)
        {
            BxPPSBLLModule module = new BxPPSBLLModule(db.Session);
            module.PDCBookingCreate(db.Session, booking, null, materials, products, null, null);
            return module.PDCBookingProcess(db.Session, booking, out message);
        }

        private static string[] Generate(TestDatabase db, params BxPPSDataSet.PDCBookingRow[] bookings)
        {
            // Calls the inner generator directly inside a DAL transaction; the bookings passed
            // here are never stored.
            using (BxPPSDALModule dal = BxPPS_DAL.BxPPS_DALModulesManager.Get(db.Session).GetDALModule())
            using (BxIADONETTransaction tx = dal.StartADONETTransaction(db.Session, true))
            {
                new BxPPSBLLModule(db.Session).PDCBookingGenerateQuantitiesInner(dal, tx, bookings.ToList(),
                    out BxPPSDataSet.PDCSerialBatchDataTable serialBatches, out BxPPSDataSet.PDCMaterialQuantitiesDataTable materials,
                    out BxPPSDataSet.PDCProductQuantitiesDataTable products);
                // None of these bookings carry batch rows, so no serial/batch table is expected.
                Assert.Null(serialBatches);
                // Materials are shown as code, item, used quantity and line; products as code,
                // item, numeric product type, completed, rejected and line.
                return materials.Select(m => m.BookingCode + " " + m.MaterialCode + " " + N(m.UsedQuantity) + " " + m.ProductionOrderMaterialLineID)
                    .Concat(products.Select(p => string.Join(" ", p.BookingCode, p.ProductCode, (int)p.ProductType, N(p.CompletedQuantity),
                        N(p.RejectedQuantity), p.ProductionOrderProductLineID))).ToArray();
            }
        }

        private static BxPPSDataSet.PDCMaterialQuantitiesDataTable Materials(decimal used)
        {
            BxPPSDataSet.PDCMaterialQuantitiesDataTable table = BxPPSDataSet.Me.NewPDCMaterialQuantitiesDataTable();
            BxPPSDataSet.PDCMaterialQuantitiesRow row = table.NewPDCMaterialQuantitiesRow();
            // Uses the temporary code and name -1 for one MAT row on line M1 of operation OP1.
            row.Code = row.Name = "-1";
            row.MaterialCode = "MAT";
            row.UsedQuantity = used;
            row.ProductionOrderMaterialLineID = "M1";
            row.ProductionOrderOperationID = "OP1";
            table.AddPDCMaterialQuantitiesRow(row);
            return table;
        }

        private static BxPPSDataSet.PDCProductQuantitiesDataTable Products(decimal completed)
        {
            BxPPSDataSet.PDCProductQuantitiesDataTable table = BxPPSDataSet.Me.NewPDCProductQuantitiesDataTable();
            AddProduct(table, "FG", completed, "PO1", BxPPSDataSet.VVProductTypeEnum.MainProduct);
            return table;
        }

        private static void AddProduct(BxPPSDataSet.PDCProductQuantitiesDataTable table, string item, decimal completed, string lineID,
            BxPPSDataSet.VVProductTypeEnum type)
        {
            BxPPSDataSet.PDCProductQuantitiesRow row = table.NewPDCProductQuantitiesRow();
            // Temporary codes count up with the table, -1 then -2, so rows added to one table
            // never share a code.
            row.Code = row.Name = "-" + (table.Count + 1);
            row.ProductType = type;
            row.ProductCode = item;
            row.CompletedQuantity = completed;
            row.ProductionOrderProductLineID = lineID;
            row.ProductionOrderOperationID = "OP1";
            table.AddPDCProductQuantitiesRow(row);
        }

        private static List<Dictionary<string, object>> Bookings(TestDatabase db)
        {
            // Ordering by posting code puts a start job (1) before an end job (3).
            return db.Rows("SELECT * FROM \"PDCBooking\" ORDER BY \"PostingCode\"");
        }

        private static object[] Error(TestDatabase db)
        {
            // Reads the first booking by posting code; the tests that call this store only one.
            Dictionary<string, object> b = Bookings(db)[0];
            return new[] { b["InventoryProcessState"], b["InventoryProcessError"], b["InventoryProcessRetryNumber"] };
        }

        /// <summary>The booking code of the table's single row, then the given columns.</summary>
        private static object[] Row(TestDatabase db, string table, string columns)
        {
            // Bookings are keyed by Code, and the child tables by BookingCode.
            string code = table == "PDCBooking" ? "\"Code\"" : "\"BookingCode\"";
            // Assert.Single fails unless the table holds exactly one row.
            return Assert.Single(db.Rows("SELECT " + code + ", " + columns + " FROM \"" + table + "\"")).Values.ToArray();
        }

        private static string Operation(TestDatabase db)
        {
            return Join(db.Rows("SELECT \"State\", \"CompletedQuantity\", \"RejectedQuantity\", \"BookedCompletedQuantity\", "
                + "\"BookedRejectedQuantity\", \"BookedJob\" FROM \"ProductionOrderOperation\""));
        }

        private static string Allocations(TestDatabase db)
        {
            return Join(db.Rows("SELECT \"OperationState\", \"BookedCompletedQuantity\", \"BookedRejectedQuantity\", \"BookedJob\" "
                + "FROM \"ResourceAllocation\" ORDER BY \"Code\""));
        }

        private static string[] Documents(TestDatabase db)
        {
            // to_regclass yields null while SBODocuments does not exist, which counts as having no
            // documents.
            if (db.Scalar("SELECT to_regclass('\"SBODocuments\"')::text") == null) return new string[0];
            // RemoveEmptyEntries turns an empty result into an empty array rather than an array
            // holding one empty string.
            return Join(db.Rows("SELECT d.\"ObjType\", l.\"ItemCode\", l.\"Quantity\", l.\"WarehouseCode\", l.\"BaseType\", l.\"BaseEntry\", "
                + "l.\"BaseLine\" FROM \"SBODocuments\" d JOIN \"SBODocumentLines\" l USING (\"DocEntry\") ORDER BY d.\"DocEntry\", l.\"LineNum\""))
                .Split(';', StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Join(List<Dictionary<string, object>> rows)
        {
            // Fields are joined by spaces and rows by semicolons.
            return string.Join(";", rows.Select(r => string.Join(" ", r.Values.Select(N))));
        }

        private static string N(object value)
        {
            // Decimals print with at most two places and no trailing zeros, so 10.000 gives "10"
            // and 125.70 gives "125.7"; other values use the invariant culture, and null becomes
            // empty.
            return value is decimal d ? d.ToString("0.##", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
