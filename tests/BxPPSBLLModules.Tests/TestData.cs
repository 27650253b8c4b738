/*
 * Extension methods insert rows straight into the test database with positional parameters @p0,
 * @p1 and so on, so every argument order must follow the table's column order; Booking alone
 * builds a row in memory without storing it.
 */
using System;
using BxPPSDataSets;

namespace BxPPSBLLModules.Tests
{
    /// <summary>
    /// Small makers of the rows the tests need: ERP master data, a production order with its lines
    /// and operation, and PDC bookings.
    /// </summary>
    public static class TestData
    {
        public static void Item(this TestDatabase db, string itemCode, bool batches = false, bool serials = false,
            BxPPSDataSet.VVProcurementMethodEnum? procurement = null, decimal avgStdPrice = 0)
        {
            // The nullable procurement is boxed through int?, so null is inserted as null rather
            // than as an enum value.
            db.Exec("INSERT INTO \"Items\" VALUES (@p0, @p1, @p2, @p3, @p4)", itemCode, batches, serials, (object)(int?)procurement, avgStdPrice);
        }

        public static void Config(this TestDatabase db, string code, string value)
        {
            db.Exec("INSERT INTO \"BXConfig\" VALUES (@p0, @p1)", code, value);
        }

        public static void UserQuery(this TestDatabase db, string name, string queryText)
        {
            // @p0 fills two columns, and the third column is fixed to 'BxTCPDC'.
            db.Exec("INSERT INTO \"UserQuery\" VALUES (@p0, @p0, 'BxTCPDC', @p1)", name, queryText);
        }

        /// <summary>
        /// Production order docEntry (DocNum docEntry + 1000) for "FG" into warehouse "01" (rejects "99"),
        /// milestone group 1 of type Product; operation line "OP{docEntry}" (planned 10) and material line
        /// "M{docEntry}" of "MAT" with base quantity 2 and a Material milestone.
        /// </summary>
        public static void ProductionOrder(this TestDatabase db, int docEntry = 1, bool outsourced = false,
            BxPPSDataSet.VVMilestoneTypeEnum mainMilestone = BxPPSDataSet.VVMilestoneTypeEnum.Product)
        {
            // DocNum is docEntry + 1000, so order 2 becomes 1002, the number named in the mismatch
            // message.
            db.Exec("INSERT INTO \"ProductionOrders\" VALUES (@p0, @p1, 'FG', @p2, '01', '99', 1, 1, @p3)",
                docEntry, docEntry + 1000, "PO" + docEntry, (int)mainMilestone);
            db.Line(docEntry, "OP" + docEntry, 0, null, 0, BxPPSDataSet.VVBOMRowTypeEnum.Material, BxPPSDataSet.VVMilestoneTypeEnum.None);
            db.Line(docEntry, "M" + docEntry, 1, "MAT", 2, BxPPSDataSet.VVBOMRowTypeEnum.Material, BxPPSDataSet.VVMilestoneTypeEnum.Material);
            // Sets only the listed columns: planned 10, which the tests' start job quantities are
            // computed from, in-house 5 and state 0.
            db.Exec("INSERT INTO \"ProductionOrderOperation\" (\"Code\", \"Name\", \"ProductionOrderDocEntry\", \"ProductionOrderDocNum\", "
                + "\"IsOutsourced\", \"PlannedQuantity\", \"InHouseQuantity\", \"State\") VALUES (@p0, @p0, @p1, @p2, @p3, 10, 5, 0)",
                "OP" + docEntry, docEntry, docEntry + 1000, outsourced);
        }

        public static void Line(this TestDatabase db, int docEntry, string bxID, int lineNumber, string itemCode, decimal baseQuantity,
            BxPPSDataSet.VVBOMRowTypeEnum rowType, BxPPSDataSet.VVMilestoneTypeEnum milestone, string distributionRule = null)
        {
            // lineNumber fills both the line number and the visual order; warehouses 01 and 99 and
            // milestone group 1 are fixed, and all four quantities start at 0.
            db.Exec("INSERT INTO \"ProductionOrders_Lines\" (\"BxID\", \"DocEntry\", \"LineNumberSBO\", \"VisualOrderSBO\", \"ItemNoSBO\", "
                + "\"WarehouseSBO\", \"RejectedWarehouse\", \"DistributionRuleSBO\", \"BaseQuantitySBO\", \"RowType\", \"MilestoneGroup\", "
                + "\"MilestoneType\", \"CompletedQuantity\", \"RejectedQuantity\", \"CompletedOutsourcedQuantity\", \"RejectedOutsourcedQuantity\") "
                + "VALUES (@p0, @p1, @p2, @p2, @p3, '01', '99', @p4, @p5, @p6, 1, @p7, 0, 0, 0, 0)",
                bxID, docEntry, lineNumber, itemCode, distributionRule, baseQuantity, (int)rowType, (int)milestone);
        }

        public static void Allocation(this TestDatabase db, string code, string operationID,
            BxPPSDataSet.VVOperationResourceStateEnum state = BxPPSDataSet.VVOperationResourceStateEnum.NEW)
        {
            // Booked quantities and booked job start at zero.
            db.Exec("INSERT INTO \"ResourceAllocation\" VALUES (@p0, @p0, @p1, @p2, 0, 0, 0, 0, 0)", code, operationID, (int)state);
        }

        /// <summary>
        /// A booking row (not stored) for operation "OP{docEntry}" on work center "WC1", allocation "RA1".
        /// </summary>
        public static BxPPSDataSet.PDCBookingRow Booking(BxPPSDataSet.VVPDCPostingCodeEnum postingCode, decimal completed = 0,
            decimal rejected = 0, int docEntry = 1)
        {
            // Each call makes a new table, so rows from two calls belong to different tables.
            BxPPSDataSet.PDCBookingDataTable table = BxPPSDataSet.Me.NewPDCBookingDataTable();
            BxPPSDataSet.PDCBookingRow booking = table.NewPDCBookingRow();
            // Code and name -1 are temporary; PDCBookingCreate stores a real code in their place.
            booking.Code = booking.Name = "-1";
            booking.EmployeeID = 7;
            booking.AllocationCode = "RA1";
            booking.WorkCenter = "WC1";
            booking.ProductionOrderDocEntry = docEntry;
            booking.ProductionOrderDocNum = docEntry + 1000;
            booking.ProductionOrderOperationID = "OP" + docEntry;
            booking.PostingCode = postingCode;
            booking.PostingDate = new DateTime(2026, 12, 14);
            booking.PostingTime = new BxLibCore.BxTime(10, 5);
            booking.CompletedQuantity = completed;
            booking.RejectedQuantity = rejected;
            // 125.7 is the booked job value that the operation and allocation checks read back.
            booking.MachineDuration = 125.7M;
            table.AddPDCBookingRow(booking);
            return booking;
        }
    }
}
