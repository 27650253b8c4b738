/*
 * Runs one production data collection booking end to end against a PostgreSQL company database. It
 * seeds item, production order, operation and allocation rows with plain SQL, builds an EndJob
 * booking with one used-material row and one completed-product row, and hands them to
 * BxPPSBLLModule.PDCBookingCreateAndProcess. The booking's code comes back through an out
 * parameter and is read again to print its inventory process state, and then every stored document
 * line is listed. Exec and Query each open and close a connection of their own, so the seed rows
 * are committed before the module runs.
 */
using System;
using BxDALInterfaces;
using BxPPSBLLModules;
using BxPPSDataSets;
using Npgsql;

namespace BxPPSExample
{
    /// <summary>
    /// Plays a caller of the module: writes a small production order, posts one PDC booking and
    /// prints the booking's state and the documents the DI API stand-in stored.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Only the server has a default; an unset database name, user or password stays null
            // and goes into the connection string as it is.
            BxDBConnectionParams session = new BxDBConnectionParams
            {
                Server = Environment.GetEnvironmentVariable("BXPPS_DB_SERVER") ?? "localhost",
                CompanyDB = Environment.GetEnvironmentVariable("BXPPS_DB_NAME"),
                DBUserName = Environment.GetEnvironmentVariable("BXPPS_DB_USER"),
                DBPassword = Environment.GetEnvironmentVariable("BXPPS_DB_PASSWORD")
            };

            // Items MAT and FG, production order 1 (FG, 10 planned) with operation OP1, material line M1
            // (2 MAT per FG) and an allocation of OP1.
            Exec(session, "INSERT INTO \"Items\" VALUES ('MAT', false, false, 1, 0), ('FG', false, false, 2, 0) ON CONFLICT DO NOTHING;"
                + "INSERT INTO \"ProductionOrders\" VALUES (1, 1001, 'FG', 'PO1', '01', '99', 1, 1, 3) ON CONFLICT DO NOTHING;"
                + "INSERT INTO \"ProductionOrders_Lines\" (\"BxID\", \"DocEntry\", \"LineNumberSBO\", \"ItemNoSBO\", \"WarehouseSBO\", "
                + "\"BaseQuantitySBO\", \"RowType\", \"MilestoneGroup\", \"MilestoneType\") VALUES ('OP1', 1, 0, NULL, '01', 0, 0, 1, 0), "
                + "('M1', 1, 1, 'MAT', '01', 2, 0, 1, 1) ON CONFLICT DO NOTHING;"
                + "INSERT INTO \"ProductionOrderOperation\" (\"Code\", \"Name\", \"ProductionOrderDocEntry\", \"ProductionOrderDocNum\", "
                + "\"IsOutsourced\", \"PlannedQuantity\", \"InHouseQuantity\") VALUES ('OP1', 'Assembly', 1, 1001, false, 10, 10) ON CONFLICT DO NOTHING;"
                + "INSERT INTO \"ResourceAllocation\" (\"Code\", \"Name\", \"ProductionOrderOperationID\", \"OperationState\") "
                + "VALUES ('RA1', 'WC1', 'OP1', 0) ON CONFLICT DO NOTHING");

            // The end of the job on work center WC1: 4 FG made from 8 MAT.
            BxPPSDataSet.PDCBookingRow booking = BxPPSDataSet.Me.NewPDCBookingDataTable().NewPDCBookingRow();
            // A code starting with "-" marks a row that is not stored yet; PDCBookingWriteRows and
            // PDCBookingWrite replace it with a sequence code when the booking is written.
            booking.Code = booking.Name = "-1";
            booking.EmployeeID = 7;
            booking.AllocationCode = "RA1";
            booking.WorkCenter = "WC1";
            booking.ProductionOrderDocEntry = 1;
            booking.ProductionOrderDocNum = 1001;
            booking.ProductionOrderOperationID = "OP1";
            // EndJob is the posting code that closes the job on the work center.
            booking.PostingCode = BxPPSDataSet.VVPDCPostingCodeEnum.EndJob;
            booking.PostingDate = DateTime.Today;
            booking.PostingTime = new BxLibCore.BxTime(10, 5);
            // Completed 4 matches the product row below; with base quantity 2 on line M1 this
            // gives the 8 MAT used.
            booking.CompletedQuantity = 4;
            booking.MachineDuration = 600;
            // NewPDCBookingRow only creates a detached row, so it must be added to its table to be
            // in the Added state before it is handed on.
            booking.Table.Rows.Add(booking);

            // The material and product rows go in tables of their own, passed next to the booking
            // row.
            BxPPSDataSet.PDCMaterialQuantitiesDataTable materials = BxPPSDataSet.Me.NewPDCMaterialQuantitiesDataTable();
            BxPPSDataSet.PDCMaterialQuantitiesRow material = materials.NewPDCMaterialQuantitiesRow();
            material.Code = material.Name = "-1";
            material.MaterialCode = "MAT";
            // 8 = 4 completed FG times the base quantity 2 of material line M1.
            material.UsedQuantity = 8;
            // Ties the used quantity to the production order's material line M1 seeded above.
            material.ProductionOrderMaterialLineID = "M1";
            material.ProductionOrderOperationID = "OP1";
            materials.AddPDCMaterialQuantitiesRow(material);

            BxPPSDataSet.PDCProductQuantitiesDataTable products = BxPPSDataSet.Me.NewPDCProductQuantitiesDataTable();
            BxPPSDataSet.PDCProductQuantitiesRow product = products.NewPDCProductQuantitiesRow();
            // "-2" keeps this temporary code apart from the material row's "-1".
            product.Code = product.Name = "-2";
            product.ProductCode = "FG";
            product.ProductType = BxPPSDataSet.VVProductTypeEnum.MainProduct;
            product.CompletedQuantity = 4;
            // A main product refers to the production order by the order's own BxID, here PO1 as
            // seeded, and not by a line BxID.
            product.ProductionOrderProductLineID = "PO1";
            product.ProductionOrderOperationID = "OP1";
            products.AddPDCProductQuantitiesRow(product);

            // The constructor takes a DAL module for the session.
            BxPPSBLLModule module = new BxPPSBLLModule(session);
            string message, code;
            // Null stands for no serial or batch rows; done tells whether processing succeeded,
            // and message carries the reason when it did not.
            bool done = module.PDCBookingCreateAndProcess(session, booking, null, materials, products, out message, out code);

            // The booking is read back in a read-only transaction of its own, so the state printed
            // is what was stored. The message is appended only when done is false.
            Console.WriteLine("Booking " + code + ": " + module.PDCBookingGetByCode(session, code).InventoryProcessState
                + (done ? "" : " " + message));
            // Document type 59 is labelled receipt; every other type is printed as issue. Rows
            // come out ordered by document entry and then by line number.
            Query(session, "SELECT d.\"DocEntry\", CASE d.\"ObjType\" WHEN 59 THEN 'receipt' ELSE 'issue' END, d.\"Reference2\", "
                + "l.\"LineNum\", l.\"Quantity\", l.\"WarehouseCode\", l.\"BaseEntry\", l.\"BaseLine\" "
                + "FROM \"SBODocuments\" d JOIN \"SBODocumentLines\" l ON l.\"DocEntry\" = d.\"DocEntry\" ORDER BY 1, 4");
        }

        /// <summary>
        /// Runs the whole semicolon-separated batch in one call on a fresh connection; the ON
        /// CONFLICT DO NOTHING clauses let the seed run again without duplicate-key errors.
        /// </summary>
        private static void Exec(BxDBConnectionParams session, string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(session.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection)) command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Prints each result row as its values joined by " | "; DBNull values print as empty text.
        /// </summary>
        private static void Query(BxDBConnectionParams session, string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(session.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A new array for each row, sized to the row's column count.
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        Console.WriteLine(string.Join(" | ", values));
                    }
                }
            }
        }
    }
}
