/*
 * Declares the typed tables of the data set and a row class for each, one pair per stored table or
 * request list. Every table constructor passes BxTable its name, a factory for its row class, its
 * primary key or null, and alternating column names and types, and BxTable builds the schema from
 * these. Every row property maps to one column through the BxRow read helper that matches the
 * column's type, and writes back through Set. Rows come from a table's NewRow or its typed New
 * method, stay detached until then, and enter the table only through Rows.Add, either directly or
 * through the typed Add method.
 */
using System;
using System.Data;
using BxLibCore;
using BxPPSDataSets.DataObjects.BxPPSDataObjectSet;

namespace BxPPSDataSets
{
    public partial class BxPPSDataSet
    {
        /// <summary>
        /// This keyless table has a single int column. GoodsIssueRow adds no properties, so that
        /// cell is read and written through the row indexer with OutsourcingPuODocNumberColumn.
        /// There a NULL comes back as DBNull.Value rather than NULL_Int, and nothing turns NULL_Int
        /// into NULL.
        /// </summary>
        public class GoodsIssueDataTable : BxTable<GoodsIssueRow>
        {
            /// <summary>
            /// Passing null as the key leaves the table without a primary key, so Rows.Find throws
            /// and duplicate rows are accepted.
            /// </summary>
            public GoodsIssueDataTable() : base("GoodsIssue", b => new GoodsIssueRow(b), null,
                "OutsourcingPuODocNumber", I) { }
            public DataColumn OutsourcingPuODocNumberColumn { get { return Column("OutsourcingPuODocNumber"); } }
        }

        /// <summary>
        /// Has only the constructor, which the table's factory calls. Cells are reached through the
        /// indexer that DataRow inherits.
        /// </summary>
        public class GoodsIssueRow : BxRow
        {
            internal GoodsIssueRow(DataRowBuilder builder) : base(builder) { }
        }

        /// <summary>
        /// This request list has no primary key. AddGoodsIssueLineRequestRow therefore accepts rows
        /// with equal or NULL Code values, and a lookup has to scan Rows or use Select instead of
        /// Rows.Find.
        /// </summary>
        public class GoodsIssueLineRequestDataTable : BxTable<GoodsIssueLineRequestRow>
        {
            public GoodsIssueLineRequestDataTable() : base("GoodsIssueLineRequest", b => new GoodsIssueLineRequestRow(b), null,
                "Code", S, "Name", S, "ItemCodeTrans", S, "QuantityTrans", D, "WarehouseTrans", S, "AccountCodeTrans", S) { }
            /// <summary>
            /// The row comes from the factory given in the constructor and stays detached until
            /// AddGoodsIssueLineRequestRow adds it. Once a row belongs to a table, Rows.Add on
            /// another table throws.
            /// </summary>
            public GoodsIssueLineRequestRow NewGoodsIssueLineRequestRow() { return NewTypedRow(); }
            public void AddGoodsIssueLineRequestRow(GoodsIssueLineRequestRow row) { Rows.Add(row); }
        }

        public class GoodsIssueLineRequestRow : BxRow
        {
            internal GoodsIssueLineRequestRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// A NULL string cell reads as null, and writing null stores NULL. An empty string is
            /// stored as a value, so it is kept apart from NULL.
            /// </summary>
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string ItemCodeTrans { get { return S("ItemCodeTrans"); } set { Set("ItemCodeTrans", value); } }
            /// <summary>
            /// A NULL quantity reads as 0, but writing 0 stores 0. After a round trip through this
            /// property, an unset quantity and a zero quantity cannot be told apart.
            /// </summary>
            public decimal QuantityTrans { get { return D("QuantityTrans"); } set { Set("QuantityTrans", value); } }
            public string WarehouseTrans { get { return S("WarehouseTrans"); } set { Set("WarehouseTrans", value); } }
            public string AccountCodeTrans { get { return S("AccountCodeTrans"); } set { Set("AccountCodeTrans", value); } }
        }

        public class IssueForProductionLineRequestDataTable : BxTable<IssueForProductionLineRequestRow>
        {
            /// <summary>
            /// Same keyless layout as the goods issue line requests, with two extra columns holding
            /// a production order line number and a material line ID.
            /// </summary>
            public IssueForProductionLineRequestDataTable() : base("IssueForProductionLineRequest", b => new IssueForProductionLineRequestRow(b), null,
                "Code", S, "Name", S, "ProductionOrderDocLineTrans", I, "ProductionOrderMaterialLineIDTrans", S, "QuantityTrans", D, "WarehouseTrans", S, "AccountCodeTrans", S) { }
            public IssueForProductionLineRequestRow NewIssueForProductionLineRequestRow() { return NewTypedRow(); }
            public void AddIssueForProductionLineRequestRow(IssueForProductionLineRequestRow row) { Rows.Add(row); }
        }

        public class IssueForProductionLineRequestRow : BxRow
        {
            internal IssueForProductionLineRequestRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            /// <summary>
            /// Int properties go through I: a NULL reads as BxCoreUtility.NULL_Int, and writing
            /// NULL_Int stores NULL, so the sentinel survives a round trip. Test the value with
            /// BxCoreUtility.IsNullInt, not against 0.
            /// </summary>
            public int ProductionOrderDocLineTrans { get { return I("ProductionOrderDocLineTrans"); } set { Set("ProductionOrderDocLineTrans", value); } }
            /// <summary>
            /// This ID is a string column, unlike the int line number above. A NULL reads as null,
            /// not as NULL_Int.
            /// </summary>
            public string ProductionOrderMaterialLineIDTrans { get { return S("ProductionOrderMaterialLineIDTrans"); } set { Set("ProductionOrderMaterialLineIDTrans", value); } }
            public decimal QuantityTrans { get { return D("QuantityTrans"); } set { Set("QuantityTrans", value); } }
            public string WarehouseTrans { get { return S("WarehouseTrans"); } set { Set("WarehouseTrans", value); } }
            public string AccountCodeTrans { get { return S("AccountCodeTrans"); } set { Set("AccountCodeTrans", value); } }
        }

        public class IssueReceiptLineSerialBatchRequestDataTable : BxTable<IssueReceiptLineSerialBatchRequestRow>
        {
            /// <summary>
            /// Keyless. The five *ReqCodeTrans columns are plain strings with no relation or
            /// constraint declared here, so nothing checks that a value matches a Code in another
            /// request table, and several of them may be set on one row.
            /// </summary>
            public IssueReceiptLineSerialBatchRequestDataTable() : base("IssueReceiptLineSerialBatchRequest", b => new IssueReceiptLineSerialBatchRequestRow(b), null,
                "Code", S, "Name", S, "ItemCodeTrans", S, "SerialBatchNoTrans", S, "IsSerialNumberTrans", B, "QuantityTrans", D, "IssueForProductionLineReqCodeTrans", S, "StockTransferLineReqCodeTrans", S, "ReceiveFromProductionLineReqCodeTrans", S, "GoodsReceiptLineReqCodeTrans", S, "GoodsIssueLineReqCodeTrans", S) { }
            public IssueReceiptLineSerialBatchRequestRow NewIssueReceiptLineSerialBatchRequestRow() { return NewTypedRow(); }
            public void AddIssueReceiptLineSerialBatchRequestRow(IssueReceiptLineSerialBatchRequestRow row) { Rows.Add(row); }
        }

        public class IssueReceiptLineSerialBatchRequestRow : BxRow
        {
            internal IssueReceiptLineSerialBatchRequestRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string ItemCodeTrans { get { return S("ItemCodeTrans"); } set { Set("ItemCodeTrans", value); } }
            public string SerialBatchNoTrans { get { return S("SerialBatchNoTrans"); } set { Set("SerialBatchNoTrans", value); } }
            /// <summary>
            /// A NULL flag reads as false, but writing false stores false rather than NULL.
            /// </summary>
            public bool IsSerialNumberTrans { get { return B("IsSerialNumberTrans"); } set { Set("IsSerialNumberTrans", value); } }
            /// <summary>
            /// Decimal like the other request quantities: a NULL reads as 0.
            /// </summary>
            public decimal QuantityTrans { get { return D("QuantityTrans"); } set { Set("QuantityTrans", value); } }
            public string IssueForProductionLineReqCodeTrans { get { return S("IssueForProductionLineReqCodeTrans"); } set { Set("IssueForProductionLineReqCodeTrans", value); } }
            public string StockTransferLineReqCodeTrans { get { return S("StockTransferLineReqCodeTrans"); } set { Set("StockTransferLineReqCodeTrans", value); } }
            public string ReceiveFromProductionLineReqCodeTrans { get { return S("ReceiveFromProductionLineReqCodeTrans"); } set { Set("ReceiveFromProductionLineReqCodeTrans", value); } }
            public string GoodsReceiptLineReqCodeTrans { get { return S("GoodsReceiptLineReqCodeTrans"); } set { Set("GoodsReceiptLineReqCodeTrans", value); } }
            public string GoodsIssueLineReqCodeTrans { get { return S("GoodsIssueLineReqCodeTrans"); } set { Set("GoodsIssueLineReqCodeTrans", value); } }
        }

        public partial class ItemsDataTable : BxTable<ItemsRow>
        {
            /// <summary>
            /// ItemCodeSBO is the primary key, so it must be unique and may not be NULL. Adding a
            /// row with a code that is already present, or with no code, throws, and Rows.Find
            /// takes the code alone. The table has no typed New or Add method, but NewRow still
            /// returns an ItemsRow through the factory.
            /// </summary>
            public ItemsDataTable() : base("Items", b => new ItemsRow(b), new[] { "ItemCodeSBO" },
                "ItemCodeSBO", S, "ManageBatchNumbersSBO", B, "ManageSerialNumbersSBO", B, "ProcurementMethodSBO", I, "AvgStdPriceSBO", D) { }
            public DataColumn ItemCodeSBOColumn { get { return Column("ItemCodeSBO"); } }
        }

        public class ItemsRow : BxRow
        {
            internal ItemsRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// As the key column, this cell can never be NULL in a row that is in the table.
            /// Assigning null stores NULL, which the key's non-null rule rejects.
            /// </summary>
            public string ItemCodeSBO { get { return S("ItemCodeSBO"); } set { Set("ItemCodeSBO", value); } }
            /// <summary>
            /// Both manage flags read false when NULL. A row with neither flag set reads the same
            /// as a row whose flags were never filled.
            /// </summary>
            public bool ManageBatchNumbersSBO { get { return B("ManageBatchNumbersSBO"); } set { Set("ManageBatchNumbersSBO", value); } }
            public bool ManageSerialNumbersSBO { get { return B("ManageSerialNumbersSBO"); } set { Set("ManageSerialNumbersSBO", value); } }
            /// <summary>
            /// Enum properties go through E, not I. A NULL reads as 0 cast to
            /// VVProcurementMethodEnum, so a stored NULL and a stored 0 give the same enum value.
            /// The setter casts to int, so the column always receives a number.
            /// </summary>
            public VVProcurementMethodEnum ProcurementMethodSBO { get { return (VVProcurementMethodEnum)E("ProcurementMethodSBO"); } set { Set("ProcurementMethodSBO", (int)value); } }
            /// <summary>
            /// A NULL price reads as 0, the same as a stored zero price.
            /// </summary>
            public decimal AvgStdPriceSBO { get { return D("AvgStdPriceSBO"); } set { Set("AvgStdPriceSBO", value); } }
        }

        public class ItemPricesDataTable : BxTable<ItemPricesRow>
        {
            /// <summary>
            /// Composite key: uniqueness applies to the pair, so one item may have rows for many
            /// price lists. Rows.Find needs an object array in key order, for example new object[]
            /// { itemCode, priceListNo }.
            /// </summary>
            public ItemPricesDataTable() : base("ItemPrices", b => new ItemPricesRow(b), new[] { "ItemCodeSBO", "PriceListNoSBO" },
                "ItemCodeSBO", S, "PriceListNoSBO", I, "PriceSBO", D, "CurrencySBO", S) { }
            public DataColumn ItemCodeSBOColumn { get { return Column("ItemCodeSBO"); } }
            public DataColumn PriceListNoSBOColumn { get { return Column("PriceListNoSBO"); } }
        }

        public class ItemPricesRow : BxRow
        {
            internal ItemPricesRow(DataRowBuilder builder) : base(builder) { }
            public string ItemCodeSBO { get { return S("ItemCodeSBO"); } set { Set("ItemCodeSBO", value); } }
            /// <summary>
            /// This is part of the key, so a row in the table never holds NULL here and the
            /// NULL_Int reading does not occur for added rows. Writing NULL_Int makes Set store
            /// NULL, which the key rejects.
            /// </summary>
            public int PriceListNoSBO { get { return I("PriceListNoSBO"); } set { Set("PriceListNoSBO", value); } }
            public decimal PriceSBO { get { return D("PriceSBO"); } set { Set("PriceSBO", value); } }
            /// <summary>
            /// CurrencySBO is an ordinary string, and a NULL reads as null.
            /// </summary>
            public string CurrencySBO { get { return S("CurrencySBO"); } set { Set("CurrencySBO", value); } }
        }

        public class ItemWarehousesDataTable : BxTable<ItemWarehousesRow>
        {
            /// <summary>
            /// The key is item and warehouse together. The row class exposes only WIPAccountSBO, so
            /// the two key cells are set through the indexer, and a row is found with Rows.Find(new
            /// object[] { item, warehouse }).
            /// </summary>
            public ItemWarehousesDataTable() : base("ItemWarehouses", b => new ItemWarehousesRow(b), new[] { "ItemCodeSBO", "WarehouseCodeSBO" },
                "ItemCodeSBO", S, "WarehouseCodeSBO", S, "WIPAccountSBO", S) { }
        }

        public class ItemWarehousesRow : BxRow
        {
            internal ItemWarehousesRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// A NULL account reads as null, so callers must handle a missing account explicitly.
            /// </summary>
            public string WIPAccountSBO { get { return S("WIPAccountSBO"); } set { Set("WIPAccountSBO", value); } }
        }

        public class PDCBookingDataTable : BxTable<PDCBookingRow>
        {
            /// <summary>
            /// Keyed on Code. PostingTime and InventoryProcessTime are declared as int columns, and
            /// the row reads and writes them as BxTime. PostingDate and InventoryProcessDate are
            /// DateTime columns.
            /// </summary>
            public PDCBookingDataTable() : base("PDCBooking", b => new PDCBookingRow(b), new[] { "Code" },
                "Code", S, "Name", S, "EmployeeID", I, "EmployeeNameTrans", S, "AllocationCode", S, "WorkCenter", S, "WorkCenterNameTrans", S, "ProductionOrderDocEntry", I, "ProductionOrderDocLine", I, "ProductionOrderDocNum", I, "ProductionOrderID", S, "ProductionOrderOperationID", S, "OperationCode", S, "OperationNameTrans", S, "TimeUoMTrans", S, "PostingCode", I, "PostingDate", T, "PostingTime", I, "CompletedQuantity", D, "RejectedQuantity", D, "MachineDuration", D, "PersonDuration", D, "ConvertedMachineDurationTrans", D, "ConvertedPersonDurationTrans", D, "NeedsApproval", B, "IsApproved", B, "InventoryProcessState", I, "InventoryProcessDate", T, "InventoryProcessTime", I, "InventoryProcessError", S, "InventoryProcessRetryNumber", I) { }
            /// <summary>
            /// Each column accessor looks the column up by name on every call. It returns the same
            /// DataColumn object for as long as the schema is unchanged.
            /// </summary>
            public DataColumn CodeColumn { get { return Column("Code"); } }
            public DataColumn InventoryProcessStateColumn { get { return Column("InventoryProcessState"); } }
            public DataColumn WorkCenterColumn { get { return Column("WorkCenter"); } }
            public DataColumn ProductionOrderOperationIDColumn { get { return Column("ProductionOrderOperationID"); } }
            public DataColumn PostingCodeColumn { get { return Column("PostingCode"); } }
            public PDCBookingRow NewPDCBookingRow() { return NewTypedRow(); }
            public void AddPDCBookingRow(PDCBookingRow row) { Rows.Add(row); }
        }

        public class PDCBookingRow : BxRow
        {
            internal PDCBookingRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// The key column: adding a booking whose Code is NULL, or whose Code is already in the
            /// table, throws.
            /// </summary>
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            /// <summary>
            /// An int column, so a NULL employee reads as NULL_Int, not 0.
            /// </summary>
            public int EmployeeID { get { return I("EmployeeID"); } set { Set("EmployeeID", value); } }
            public string EmployeeNameTrans { get { return S("EmployeeNameTrans"); } set { Set("EmployeeNameTrans", value); } }
            public string AllocationCode { get { return S("AllocationCode"); } set { Set("AllocationCode", value); } }
            public string WorkCenter { get { return S("WorkCenter"); } set { Set("WorkCenter", value); } }
            public string WorkCenterNameTrans { get { return S("WorkCenterNameTrans"); } set { Set("WorkCenterNameTrans", value); } }
            /// <summary>
            /// The production order entry, line and number are three independent int columns, and
            /// each reads as NULL_Int when unset. Nothing here keeps them consistent with one
            /// another.
            /// </summary>
            public int ProductionOrderDocEntry { get { return I("ProductionOrderDocEntry"); } set { Set("ProductionOrderDocEntry", value); } }
            public int ProductionOrderDocLine { get { return I("ProductionOrderDocLine"); } set { Set("ProductionOrderDocLine", value); } }
            public int ProductionOrderDocNum { get { return I("ProductionOrderDocNum"); } set { Set("ProductionOrderDocNum", value); } }
            public string ProductionOrderID { get { return S("ProductionOrderID"); } set { Set("ProductionOrderID", value); } }
            public string ProductionOrderOperationID { get { return S("ProductionOrderOperationID"); } set { Set("ProductionOrderOperationID", value); } }
            public string OperationCode { get { return S("OperationCode"); } set { Set("OperationCode", value); } }
            public string OperationNameTrans { get { return S("OperationNameTrans"); } set { Set("OperationNameTrans", value); } }
            public string TimeUoMTrans { get { return S("TimeUoMTrans"); } set { Set("TimeUoMTrans", value); } }
            /// <summary>
            /// Read through E, so a NULL posting code reads as 0 cast to VVPDCPostingCodeEnum. The
            /// setter stores the enum's int value.
            /// </summary>
            public VVPDCPostingCodeEnum PostingCode { get { return (VVPDCPostingCodeEnum)E("PostingCode"); } set { Set("PostingCode", (int)value); } }
            /// <summary>
            /// A NULL date reads as DateTime.MinValue, but writing DateTime.MinValue stores that
            /// date, not NULL.
            /// </summary>
            public DateTime PostingDate { get { return T("PostingDate"); } set { Set("PostingDate", value); } }
            /// <summary>
            /// Stored as an int. The getter splits the value with Time, so 905 gives BxTime(9, 5),
            /// and the setter stores BxTime.ToInt() for a value or NULL for null.
            /// </summary>
            public BxTime PostingTime { get { return Time("PostingTime"); } set { Set("PostingTime", value); } }
            public decimal CompletedQuantity { get { return D("CompletedQuantity"); } set { Set("CompletedQuantity", value); } }
            public decimal RejectedQuantity { get { return D("RejectedQuantity"); } set { Set("RejectedQuantity", value); } }
            /// <summary>
            /// A NULL duration reads as 0, the same as a stored zero.
            /// </summary>
            public decimal MachineDuration { get { return D("MachineDuration"); } set { Set("MachineDuration", value); } }
            public decimal PersonDuration { get { return D("PersonDuration"); } set { Set("PersonDuration", value); } }
            /// <summary>
            /// The converted durations are separate decimal columns, and nothing here derives them
            /// from MachineDuration or PersonDuration.
            /// </summary>
            public decimal ConvertedMachineDurationTrans { get { return D("ConvertedMachineDurationTrans"); } set { Set("ConvertedMachineDurationTrans", value); } }
            public decimal ConvertedPersonDurationTrans { get { return D("ConvertedPersonDurationTrans"); } set { Set("ConvertedPersonDurationTrans", value); } }
            /// <summary>
            /// Both approval flags read false when NULL, so a booking with unset flags reads as
            /// needing no approval and not approved.
            /// </summary>
            public bool NeedsApproval { get { return B("NeedsApproval"); } set { Set("NeedsApproval", value); } }
            public bool IsApproved { get { return B("IsApproved"); } set { Set("IsApproved", value); } }
            /// <summary>
            /// A NULL state reads as 0 cast to VVPDCProcessStateEnum. The table exposes
            /// InventoryProcessStateColumn for filtering on the stored number.
            /// </summary>
            public VVPDCProcessStateEnum InventoryProcessState { get { return (VVPDCProcessStateEnum)E("InventoryProcessState"); } set { Set("InventoryProcessState", (int)value); } }
            public DateTime InventoryProcessDate { get { return T("InventoryProcessDate"); } set { Set("InventoryProcessDate", value); } }
            /// <summary>
            /// Same int-to-BxTime mapping as PostingTime. A NULL or NULL_Int cell gives null.
            /// </summary>
            public BxTime InventoryProcessTime { get { return Time("InventoryProcessTime"); } set { Set("InventoryProcessTime", value); } }
            /// <summary>
            /// A NULL error reads as null. Writing null clears the cell to NULL.
            /// </summary>
            public string InventoryProcessError { get { return S("InventoryProcessError"); } set { Set("InventoryProcessError", value); } }
            /// <summary>
            /// The retry count goes through I, so a NULL count reads as NULL_Int, not 0. Check it
            /// with BxCoreUtility.IsNullInt before doing arithmetic on it.
            /// </summary>
            public int InventoryProcessRetryNumber { get { return I("InventoryProcessRetryNumber"); } set { Set("InventoryProcessRetryNumber", value); } }
        }

        public class PDCMaterialQuantitiesDataTable : BxTable<PDCMaterialQuantitiesRow>
        {
            /// <summary>
            /// Keyed on its own Code. BookingCode is a plain string column with no relation or
            /// foreign key constraint declared on it here, so these rows are neither checked nor
            /// cascaded when another table changes.
            /// </summary>
            public PDCMaterialQuantitiesDataTable() : base("PDCMaterialQuantities", b => new PDCMaterialQuantitiesRow(b), new[] { "Code" },
                "Code", S, "Name", S, "BookingCode", S, "MaterialCode", S, "MaterialType", I, "UsedQuantity", D, "ProductionOrderMaterialLineID", S, "ProductionOrderOperationID", S, "VisOrderTrans", I, "ProdOrderDocEntry", I, "ProdOrderDocNum", I, "ProdOrderDocLine", I) { }
            public DataColumn BookingCodeColumn { get { return Column("BookingCode"); } }
            public PDCMaterialQuantitiesRow NewPDCMaterialQuantitiesRow() { return NewTypedRow(); }
            public void AddPDCMaterialQuantitiesRow(PDCMaterialQuantitiesRow row) { Rows.Add(row); }
        }

        public class PDCMaterialQuantitiesRow : BxRow
        {
            internal PDCMaterialQuantitiesRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            /// <summary>
            /// A NULL booking code reads as null. BookingCodeColumn allows filtering the table on
            /// this column.
            /// </summary>
            public string BookingCode { get { return S("BookingCode"); } set { Set("BookingCode", value); } }
            public string MaterialCode { get { return S("MaterialCode"); } set { Set("MaterialCode", value); } }
            /// <summary>
            /// Read through E, so a NULL material type reads as 0 cast to VVBOMRowTypeEnum.
            /// </summary>
            public VVBOMRowTypeEnum MaterialType { get { return (VVBOMRowTypeEnum)E("MaterialType"); } set { Set("MaterialType", (int)value); } }
            /// <summary>
            /// A NULL used quantity reads as 0.
            /// </summary>
            public decimal UsedQuantity { get { return D("UsedQuantity"); } set { Set("UsedQuantity", value); } }
            public string ProductionOrderMaterialLineID { get { return S("ProductionOrderMaterialLineID"); } set { Set("ProductionOrderMaterialLineID", value); } }
            public string ProductionOrderOperationID { get { return S("ProductionOrderOperationID"); } set { Set("ProductionOrderOperationID", value); } }
            /// <summary>
            /// These int columns read as NULL_Int when NULL, so compare them with
            /// BxCoreUtility.IsNullInt before using them as numbers.
            /// </summary>
            public int VisOrderTrans { get { return I("VisOrderTrans"); } set { Set("VisOrderTrans", value); } }
            public int ProdOrderDocEntry { get { return I("ProdOrderDocEntry"); } set { Set("ProdOrderDocEntry", value); } }
            public int ProdOrderDocNum { get { return I("ProdOrderDocNum"); } set { Set("ProdOrderDocNum", value); } }
            public int ProdOrderDocLine { get { return I("ProdOrderDocLine"); } set { Set("ProdOrderDocLine", value); } }
        }

        public class PDCOperationParametersDataTable : BxTable<PDCOperationParametersRow>
        {
            /// <summary>
            /// The row class exposes only Code and Name. PDCBookingCode is reached through
            /// PDCBookingCodeColumn and the row indexer, where a NULL comes back as DBNull.Value
            /// rather than null.
            /// </summary>
            public PDCOperationParametersDataTable() : base("PDCOperationParameters", b => new PDCOperationParametersRow(b), new[] { "Code" },
                "Code", S, "Name", S, "PDCBookingCode", S) { }
            public DataColumn PDCBookingCodeColumn { get { return Column("PDCBookingCode"); } }
        }

        public class PDCOperationParametersRow : BxRow
        {
            internal PDCOperationParametersRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// As the key column, Code may not be NULL or repeated within the table.
            /// </summary>
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
        }

        public class PDCProductQuantitiesDataTable : BxTable<PDCProductQuantitiesRow>
        {
            /// <summary>
            /// Same keyed layout as PDCMaterialQuantities, but with completed and rejected
            /// quantities per product instead of a used quantity, and with no line number column.
            /// </summary>
            public PDCProductQuantitiesDataTable() : base("PDCProductQuantities", b => new PDCProductQuantitiesRow(b), new[] { "Code" },
                "Code", S, "Name", S, "BookingCode", S, "ProductCode", S, "ProductType", I, "CompletedQuantity", D, "RejectedQuantity", D, "ProductionOrderProductLineID", S, "ProductionOrderOperationID", S, "ProdOrderDocEntry", I, "ProdOrderDocNum", I) { }
            public DataColumn BookingCodeColumn { get { return Column("BookingCode"); } }
            public PDCProductQuantitiesRow NewPDCProductQuantitiesRow() { return NewTypedRow(); }
            public void AddPDCProductQuantitiesRow(PDCProductQuantitiesRow row) { Rows.Add(row); }
        }

        public class PDCProductQuantitiesRow : BxRow
        {
            internal PDCProductQuantitiesRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string BookingCode { get { return S("BookingCode"); } set { Set("BookingCode", value); } }
            public string ProductCode { get { return S("ProductCode"); } set { Set("ProductCode", value); } }
            /// <summary>
            /// Read through E, so a NULL product type reads as 0 cast to VVProductTypeEnum.
            /// </summary>
            public VVProductTypeEnum ProductType { get { return (VVProductTypeEnum)E("ProductType"); } set { Set("ProductType", (int)value); } }
            public decimal CompletedQuantity { get { return D("CompletedQuantity"); } set { Set("CompletedQuantity", value); } }
            /// <summary>
            /// Completed and rejected quantities are separate columns, and each reads as 0 when
            /// NULL.
            /// </summary>
            public decimal RejectedQuantity { get { return D("RejectedQuantity"); } set { Set("RejectedQuantity", value); } }
            public string ProductionOrderProductLineID { get { return S("ProductionOrderProductLineID"); } set { Set("ProductionOrderProductLineID", value); } }
            public string ProductionOrderOperationID { get { return S("ProductionOrderOperationID"); } set { Set("ProductionOrderOperationID", value); } }
            public int ProdOrderDocEntry { get { return I("ProdOrderDocEntry"); } set { Set("ProdOrderDocEntry", value); } }
            public int ProdOrderDocNum { get { return I("ProdOrderDocNum"); } set { Set("ProdOrderDocNum", value); } }
        }

        public class PDCSerialBatchDataTable : BxTable<PDCSerialBatchRow>
        {
            /// <summary>
            /// Keyed on Code. BookingCode, ItemCode and WorkCenter are plain strings, and the three
            /// flag columns each read false when NULL.
            /// </summary>
            public PDCSerialBatchDataTable() : base("PDCSerialBatch", b => new PDCSerialBatchRow(b), new[] { "Code" },
                "Code", S, "Name", S, "BookingCode", S, "ItemCode", S, "SerialBatchNo", S, "Quantity", D, "IsForMaterial", B, "IsRejected", B, "IsSerialNumber", B, "ProductionOrderOperationID", S, "WorkCenter", S) { }
            public DataColumn BookingCodeColumn { get { return Column("BookingCode"); } }
            public PDCSerialBatchRow NewPDCSerialBatchRow() { return NewTypedRow(); }
            public void AddPDCSerialBatchRow(PDCSerialBatchRow row) { Rows.Add(row); }
        }

        public class PDCSerialBatchRow : BxRow
        {
            internal PDCSerialBatchRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string BookingCode { get { return S("BookingCode"); } set { Set("BookingCode", value); } }
            public string ItemCode { get { return S("ItemCode"); } set { Set("ItemCode", value); } }
            public string SerialBatchNo { get { return S("SerialBatchNo"); } set { Set("SerialBatchNo", value); } }
            /// <summary>
            /// A NULL quantity reads as 0, the same as a stored zero.
            /// </summary>
            public decimal Quantity { get { return D("Quantity"); } set { Set("Quantity", value); } }
            /// <summary>
            /// The three flags are independent columns, and nothing here stops a row from having
            /// several of them set at once.
            /// </summary>
            public bool IsForMaterial { get { return B("IsForMaterial"); } set { Set("IsForMaterial", value); } }
            public bool IsRejected { get { return B("IsRejected"); } set { Set("IsRejected", value); } }
            public bool IsSerialNumber { get { return B("IsSerialNumber"); } set { Set("IsSerialNumber", value); } }
            public string ProductionOrderOperationID { get { return S("ProductionOrderOperationID"); } set { Set("ProductionOrderOperationID", value); } }
            public string WorkCenter { get { return S("WorkCenter"); } set { Set("WorkCenter", value); } }
        }

        public class PriceListDataTable : BxTable<PriceListRow>
        {
            /// <summary>
            /// Keyed on the int PriceListNoSBO. The row exposes only that key, so the name is read
            /// through PriceListNameSBOColumn with the row indexer.
            /// </summary>
            public PriceListDataTable() : base("PriceList", b => new PriceListRow(b), new[] { "PriceListNoSBO" },
                "PriceListNoSBO", I, "PriceListNameSBO", S) { }
            public DataColumn PriceListNameSBOColumn { get { return Column("PriceListNameSBO"); } }
        }

        public class PriceListRow : BxRow
        {
            internal PriceListRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// As the key, this cell is never NULL inside the table. Writing NULL_Int would store
            /// NULL, which the key rejects.
            /// </summary>
            public int PriceListNoSBO { get { return I("PriceListNoSBO"); } set { Set("PriceListNoSBO", value); } }
        }

        public class ProductTrees_LinesDataTable : BxTable<ProductTrees_LinesRow>
        {
            /// <summary>
            /// The composite key is in the order Father, Code, and Rows.Find must get the values in
            /// that order. The row exposes Code and PriceSBO but not Father, so Father is set
            /// through FatherColumn and the indexer.
            /// </summary>
            public ProductTrees_LinesDataTable() : base("ProductTrees_Lines", b => new ProductTrees_LinesRow(b), new[] { "Father", "Code" },
                "Father", S, "Code", S, "PriceSBO", D) { }
            public DataColumn CodeColumn { get { return Column("Code"); } }
            public DataColumn FatherColumn { get { return Column("Father"); } }
        }

        public class ProductTrees_LinesRow : BxRow
        {
            internal ProductTrees_LinesRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            /// <summary>
            /// A NULL price reads as 0.
            /// </summary>
            public decimal PriceSBO { get { return D("PriceSBO"); } set { Set("PriceSBO", value); } }
        }

        public class ProductionOrderOperationDataTable : BxTable<ProductionOrderOperationRow>
        {
            /// <summary>
            /// The factory builds ProductionOrderOperationObjectRow, so every row in this table has
            /// that runtime class, while the table and its indexer are typed by
            /// ProductionOrderOperationRow.
            /// </summary>
            public ProductionOrderOperationDataTable() : base("ProductionOrderOperation", b => new ProductionOrderOperationObjectRow(b), new[] { "Code" },
                "Code", S, "Name", S, "ProductionOrderDocEntry", I, "ProductionOrderDocNum", I, "IsOutsourced", B, "PlannedQuantity", D, "InHouseQuantity", D, "State", I, "CompletedQuantity", D, "RejectedQuantity", D, "BookedCompletedQuantity", D, "BookedRejectedQuantity", D, "BookedSetup", D, "BookedJob", D, "BookedTeardown", D) { }
            public DataColumn CodeColumn { get { return Column("Code"); } }
            public DataColumn ProductionOrderDocEntryColumn { get { return Column("ProductionOrderDocEntry"); } }
            public DataColumn ProductionOrderDocNumColumn { get { return Column("ProductionOrderDocNum"); } }
        }

        public class ProductionOrderOperationRow : BxRow
        {
            /// <summary>
            /// Protected internal, so the row class created by the table's factory can derive from
            /// it.
            /// </summary>
            protected internal ProductionOrderOperationRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public int ProductionOrderDocEntry { get { return I("ProductionOrderDocEntry"); } set { Set("ProductionOrderDocEntry", value); } }
            public int ProductionOrderDocNum { get { return I("ProductionOrderDocNum"); } set { Set("ProductionOrderDocNum", value); } }
            public bool IsOutsourced { get { return B("IsOutsourced"); } set { Set("IsOutsourced", value); } }
            /// <summary>
            /// Planned and in-house quantities are separate decimal columns, and each reads as 0
            /// when NULL.
            /// </summary>
            public decimal PlannedQuantity { get { return D("PlannedQuantity"); } set { Set("PlannedQuantity", value); } }
            public decimal InHouseQuantity { get { return D("InHouseQuantity"); } set { Set("InHouseQuantity", value); } }
            /// <summary>
            /// Read through E, so a NULL state reads as 0 cast to VVOperationLineStateEnum.
            /// </summary>
            public VVOperationLineStateEnum State { get { return (VVOperationLineStateEnum)E("State"); } set { Set("State", (int)value); } }
            public decimal CompletedQuantity { get { return D("CompletedQuantity"); } set { Set("CompletedQuantity", value); } }
            public decimal RejectedQuantity { get { return D("RejectedQuantity"); } set { Set("RejectedQuantity", value); } }
            /// <summary>
            /// The booked values are stored columns that nothing here computes. Each reads as 0
            /// when NULL, the same as a stored zero.
            /// </summary>
            public decimal BookedCompletedQuantity { get { return D("BookedCompletedQuantity"); } set { Set("BookedCompletedQuantity", value); } }
            public decimal BookedRejectedQuantity { get { return D("BookedRejectedQuantity"); } set { Set("BookedRejectedQuantity", value); } }
            public decimal BookedSetup { get { return D("BookedSetup"); } set { Set("BookedSetup", value); } }
            public decimal BookedJob { get { return D("BookedJob"); } set { Set("BookedJob", value); } }
            public decimal BookedTeardown { get { return D("BookedTeardown"); } set { Set("BookedTeardown", value); } }
        }

        public class ProductionOrdersDataTable : BxTable<ProductionOrdersRow>
        {
            /// <summary>
            /// Keyed on the int AbsoluteEntrySBO, and the factory builds ProductionOrdersObjectRow.
            /// BxID is not a key here, so it is neither unique nor required.
            /// </summary>
            public ProductionOrdersDataTable() : base("ProductionOrders", b => new ProductionOrdersObjectRow(b), new[] { "AbsoluteEntrySBO" },
                "AbsoluteEntrySBO", I, "DocumentNumberSBO", I, "ItemNoSBO", S, "BxID", S, "WarehouseSBO", S, "RejectedWarehouse", S, "BaseQuantity", D, "MilestoneGroup", I, "MilestoneType", I) { }
            public DataColumn AbsoluteEntrySBOColumn { get { return Column("AbsoluteEntrySBO"); } }
            public DataColumn BxIDColumn { get { return Column("BxID"); } }
        }

        public class ProductionOrdersRow : BxRow
        {
            protected internal ProductionOrdersRow(DataRowBuilder builder) : base(builder) { }
            public int AbsoluteEntrySBO { get { return I("AbsoluteEntrySBO"); } set { Set("AbsoluteEntrySBO", value); } }
            public int DocumentNumberSBO { get { return I("DocumentNumberSBO"); } set { Set("DocumentNumberSBO", value); } }
            public string ItemNoSBO { get { return S("ItemNoSBO"); } set { Set("ItemNoSBO", value); } }
            /// <summary>
            /// Not part of the key, so two orders may share a BxID or leave it NULL. The lookup has
            /// to go through BxIDColumn, not Rows.Find.
            /// </summary>
            public string BxID { get { return S("BxID"); } set { Set("BxID", value); } }
            public string WarehouseSBO { get { return S("WarehouseSBO"); } set { Set("WarehouseSBO", value); } }
            public string RejectedWarehouse { get { return S("RejectedWarehouse"); } set { Set("RejectedWarehouse", value); } }
            public decimal BaseQuantity { get { return D("BaseQuantity"); } set { Set("BaseQuantity", value); } }
            /// <summary>
            /// MilestoneGroup is read through I, so a NULL reads as NULL_Int. MilestoneType goes
            /// through E, so a NULL reads as 0. The two columns treat NULL differently.
            /// </summary>
            public int MilestoneGroup { get { return I("MilestoneGroup"); } set { Set("MilestoneGroup", value); } }
            public VVMilestoneTypeEnum MilestoneType { get { return (VVMilestoneTypeEnum)E("MilestoneType"); } set { Set("MilestoneType", (int)value); } }
        }

        public class ProductionOrders_LinesDataTable : BxTable<ProductionOrders_LinesRow>
        {
            /// <summary>
            /// Keyed on the string BxID, not on DocEntry and LineNumberSBO, so several lines may
            /// share a DocEntry. The factory builds ProductionOrders_LinesObjectRow for each row.
            /// </summary>
            public ProductionOrders_LinesDataTable() : base("ProductionOrders_Lines", b => new ProductionOrders_LinesObjectRow(b), new[] { "BxID" },
                "BxID", S, "DocEntry", I, "LineNumberSBO", I, "VisualOrderSBO", I, "ItemNoSBO", S, "WarehouseSBO", S, "RejectedWarehouse", S, "DistributionRuleSBO", S, "BaseQuantitySBO", D, "RowType", I, "MilestoneGroup", I, "MilestoneType", I, "CompletedQuantity", D, "RejectedQuantity", D, "CompletedOutsourcedQuantity", D, "RejectedOutsourcedQuantity", D, "DocNumberTrans", I, "PlannedInhouseQuantityTrans", D) { }
            public DataColumn BxIDColumn { get { return Column("BxID"); } }
            public DataColumn DocEntryColumn { get { return Column("DocEntry"); } }
            public DataColumn LineNumberSBOColumn { get { return Column("LineNumberSBO"); } }
            public DataColumn RowTypeColumn { get { return Column("RowType"); } }
        }

        public class ProductionOrders_LinesRow : BxRow
        {
            protected internal ProductionOrders_LinesRow(DataRowBuilder builder) : base(builder) { }
            public string BxID { get { return S("BxID"); } set { Set("BxID", value); } }
            /// <summary>
            /// DocEntry and DocumentAbsoluteEntrySBO read and write the same column, so setting
            /// either one changes both.
            /// </summary>
            public int DocEntry { get { return I("DocEntry"); } set { Set("DocEntry", value); } }
            public int LineNumberSBO { get { return I("LineNumberSBO"); } set { Set("LineNumberSBO", value); } }
            public int VisualOrderSBO { get { return I("VisualOrderSBO"); } set { Set("VisualOrderSBO", value); } }
            public string ItemNoSBO { get { return S("ItemNoSBO"); } set { Set("ItemNoSBO", value); } }
            public string WarehouseSBO { get { return S("WarehouseSBO"); } set { Set("WarehouseSBO", value); } }
            public string RejectedWarehouse { get { return S("RejectedWarehouse"); } set { Set("RejectedWarehouse", value); } }
            public string DistributionRuleSBO { get { return S("DistributionRuleSBO"); } set { Set("DistributionRuleSBO", value); } }
            public decimal BaseQuantitySBO { get { return D("BaseQuantitySBO"); } set { Set("BaseQuantitySBO", value); } }
            /// <summary>
            /// Read through E, so a NULL row type reads as 0 cast to VVBOMRowTypeEnum.
            /// </summary>
            public VVBOMRowTypeEnum RowType { get { return (VVBOMRowTypeEnum)E("RowType"); } set { Set("RowType", (int)value); } }
            /// <summary>
            /// As on the order itself, the group reads NULL_Int when unset while the type reads 0.
            /// </summary>
            public int MilestoneGroup { get { return I("MilestoneGroup"); } set { Set("MilestoneGroup", value); } }
            public VVMilestoneTypeEnum MilestoneType { get { return (VVMilestoneTypeEnum)E("MilestoneType"); } set { Set("MilestoneType", (int)value); } }
            public decimal CompletedQuantity { get { return D("CompletedQuantity"); } set { Set("CompletedQuantity", value); } }
            public decimal RejectedQuantity { get { return D("RejectedQuantity"); } set { Set("RejectedQuantity", value); } }
            /// <summary>
            /// The outsourced quantities are separate from the completed and rejected quantities,
            /// and all four read as 0 when NULL.
            /// </summary>
            public decimal CompletedOutsourcedQuantity { get { return D("CompletedOutsourcedQuantity"); } set { Set("CompletedOutsourcedQuantity", value); } }
            public decimal RejectedOutsourcedQuantity { get { return D("RejectedOutsourcedQuantity"); } set { Set("RejectedOutsourcedQuantity", value); } }
            public int DocNumberTrans { get { return I("DocNumberTrans"); } set { Set("DocNumberTrans", value); } }
            public decimal PlannedInhouseQuantityTrans { get { return D("PlannedInhouseQuantityTrans"); } set { Set("PlannedInhouseQuantityTrans", value); } }
            public int DocumentAbsoluteEntrySBO { get { return I("DocEntry"); } set { Set("DocEntry", value); } }
        }

        public class PurchaseOrderLineExtensionDataTable : BxTable<PurchaseOrderLineExtensionRow>
        {
            /// <summary>
            /// Keyed on Code. PurchaseOrderDocNum is an int that reads as NULL_Int when unset, and
            /// the operation line ID is a plain string.
            /// </summary>
            public PurchaseOrderLineExtensionDataTable() : base("PurchaseOrderLineExtension", b => new PurchaseOrderLineExtensionRow(b), new[] { "Code" },
                "Code", S, "Name", S, "PurchaseOrderDocNum", I, "ProductionOrderOperationLineID", S) { }
            public DataColumn CodeColumn { get { return Column("Code"); } }
        }

        public class PurchaseOrderLineExtensionRow : BxRow
        {
            internal PurchaseOrderLineExtensionRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            /// <summary>
            /// A NULL document number reads as NULL_Int, not 0.
            /// </summary>
            public int PurchaseOrderDocNum { get { return I("PurchaseOrderDocNum"); } set { Set("PurchaseOrderDocNum", value); } }
            public string ProductionOrderOperationLineID { get { return S("ProductionOrderOperationLineID"); } set { Set("ProductionOrderOperationLineID", value); } }
        }

        public partial class PurchaseOrderLineMaterialsDataTable : BxTable<PurchaseOrderLineMaterialsRow>
        {
            /// <summary>
            /// Keyed on Code. PurchaseOrderLineExtensionCode is a plain string with no relation
            /// declared here, and three columns are exposed as DataColumn objects for filtering.
            /// </summary>
            public PurchaseOrderLineMaterialsDataTable() : base("PurchaseOrderLineMaterials", b => new PurchaseOrderLineMaterialsRow(b), new[] { "Code" },
                "Code", S, "Name", S, "PurchaseOrderLineExtensionCode", S, "MaterialCode", S, "ProductionOrderMaterialLineID", S, "QuantityTransfered", D, "QuantityDelivered", D) { }
            public DataColumn PurchaseOrderLineExtensionCodeColumn { get { return Column("PurchaseOrderLineExtensionCode"); } }
            public DataColumn MaterialCodeColumn { get { return Column("MaterialCode"); } }
            public DataColumn ProductionOrderMaterialLineIDColumn { get { return Column("ProductionOrderMaterialLineID"); } }
        }

        public class PurchaseOrderLineMaterialsRow : BxRow
        {
            internal PurchaseOrderLineMaterialsRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string PurchaseOrderLineExtensionCode { get { return S("PurchaseOrderLineExtensionCode"); } set { Set("PurchaseOrderLineExtensionCode", value); } }
            public string MaterialCode { get { return S("MaterialCode"); } set { Set("MaterialCode", value); } }
            public string ProductionOrderMaterialLineID { get { return S("ProductionOrderMaterialLineID"); } set { Set("ProductionOrderMaterialLineID", value); } }
            /// <summary>
            /// Transferred and delivered quantities are separate decimal columns, and each reads as
            /// 0 when NULL.
            /// </summary>
            public decimal QuantityTransfered { get { return D("QuantityTransfered"); } set { Set("QuantityTransfered", value); } }
            public decimal QuantityDelivered { get { return D("QuantityDelivered"); } set { Set("QuantityDelivered", value); } }
        }

        public class PurchaseOrderLineProductsDataTable : BxTable<PurchaseOrderLineProductsRow>
        {
            /// <summary>
            /// Keyed on Code, with the same PurchaseOrderLineExtensionCode link column as the
            /// materials table. ProductType is stored as an int.
            /// </summary>
            public PurchaseOrderLineProductsDataTable() : base("PurchaseOrderLineProducts", b => new PurchaseOrderLineProductsRow(b), new[] { "Code" },
                "Code", S, "Name", S, "PurchaseOrderLineExtensionCode", S, "ProductCode", S, "ProductType", I, "ProductionOrderProductLineID", S, "ProductionOrderOperationID", S) { }
            public DataColumn PurchaseOrderLineExtensionCodeColumn { get { return Column("PurchaseOrderLineExtensionCode"); } }
            public DataColumn ProductTypeColumn { get { return Column("ProductType"); } }
            public DataColumn ProductionOrderOperationIDColumn { get { return Column("ProductionOrderOperationID"); } }
        }

        public class PurchaseOrderLineProductsRow : BxRow
        {
            internal PurchaseOrderLineProductsRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string PurchaseOrderLineExtensionCode { get { return S("PurchaseOrderLineExtensionCode"); } set { Set("PurchaseOrderLineExtensionCode", value); } }
            public string ProductCode { get { return S("ProductCode"); } set { Set("ProductCode", value); } }
            /// <summary>
            /// Read through E, so a NULL product type reads as 0 cast to VVProductTypeEnum.
            /// </summary>
            public VVProductTypeEnum ProductType { get { return (VVProductTypeEnum)E("ProductType"); } set { Set("ProductType", (int)value); } }
            public string ProductionOrderProductLineID { get { return S("ProductionOrderProductLineID"); } set { Set("ProductionOrderProductLineID", value); } }
            public string ProductionOrderOperationID { get { return S("ProductionOrderOperationID"); } set { Set("ProductionOrderOperationID", value); } }
        }

        public class PurchaseOrders_LinesDataTable : BxTable<PurchaseOrders_LinesRow>
        {
            /// <summary>
            /// The composite int key is in the order DocEntrySBO, LineNumSBO. The row exposes
            /// LineNumSBO and ItemCodeSBO but not DocEntrySBO, so DocEntrySBO is set through
            /// DocEntrySBOColumn and the indexer.
            /// </summary>
            public PurchaseOrders_LinesDataTable() : base("PurchaseOrders_Lines", b => new PurchaseOrders_LinesRow(b), new[] { "DocEntrySBO", "LineNumSBO" },
                "DocEntrySBO", I, "LineNumSBO", I, "ItemCodeSBO", S) { }
            public DataColumn DocEntrySBOColumn { get { return Column("DocEntrySBO"); } }
            public DataColumn ItemCodeSBOColumn { get { return Column("ItemCodeSBO"); } }
            public DataColumn LineNumSBOColumn { get { return Column("LineNumSBO"); } }
        }

        public class PurchaseOrders_LinesRow : BxRow
        {
            internal PurchaseOrders_LinesRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// As part of the key, this cell is never NULL in a row that is in the table.
            /// </summary>
            public int LineNumSBO { get { return I("LineNumSBO"); } set { Set("LineNumSBO", value); } }
            public string ItemCodeSBO { get { return S("ItemCodeSBO"); } set { Set("ItemCodeSBO", value); } }
        }

        public class PurchaseOrders_TextLinesDataTable : BxTable<PurchaseOrders_TextLinesRow>
        {
            /// <summary>
            /// The key is DocEntry and LineSeqSBO together. The row exposes DocEntry and
            /// LineTextSBO but not LineSeqSBO, so LineSeqSBO is only reachable through the indexer.
            /// </summary>
            public PurchaseOrders_TextLinesDataTable() : base("PurchaseOrders_TextLines", b => new PurchaseOrders_TextLinesRow(b), new[] { "DocEntry", "LineSeqSBO" },
                "DocEntry", I, "LineSeqSBO", I, "LineTextSBO", S) { }
            public DataColumn DocEntryColumn { get { return Column("DocEntry"); } }
        }

        public class PurchaseOrders_TextLinesRow : BxRow
        {
            internal PurchaseOrders_TextLinesRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// As part of the key, DocEntry is never NULL in the table. Writing NULL_Int stores
            /// NULL, which the key rejects.
            /// </summary>
            public int DocEntry { get { return I("DocEntry"); } set { Set("DocEntry", value); } }
            /// <summary>
            /// A NULL text reads as null.
            /// </summary>
            public string LineTextSBO { get { return S("LineTextSBO"); } set { Set("LineTextSBO", value); } }
        }

        public class QualityAssuranceJournalDataTable : BxTable<QualityAssuranceJournalRow>
        {
            /// <summary>
            /// Keyed on Code. QAJournalHeadCode is a plain string with no relation declared on it
            /// here.
            /// </summary>
            public QualityAssuranceJournalDataTable() : base("QualityAssuranceJournal", b => new QualityAssuranceJournalRow(b), new[] { "Code" },
                "Code", S, "Name", S, "QAJournalHeadCode", S) { }
            /// <summary>
            /// Returns a detached row. Its Code must be set to a new, non-NULL value before
            /// AddQualityAssuranceJournalRow, or the add throws.
            /// </summary>
            public QualityAssuranceJournalRow NewQualityAssuranceJournalRow() { return NewTypedRow(); }
            public void AddQualityAssuranceJournalRow(QualityAssuranceJournalRow row) { Rows.Add(row); }
        }

        public class QualityAssuranceJournalRow : BxRow
        {
            internal QualityAssuranceJournalRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string QAJournalHeadCode { get { return S("QAJournalHeadCode"); } set { Set("QAJournalHeadCode", value); } }
        }

        public class QualityAssuranceJournalHeadDataTable : BxTable<QualityAssuranceJournalHeadRow>
        {
            /// <summary>
            /// Only two string columns, with Code as the key.
            /// </summary>
            public QualityAssuranceJournalHeadDataTable() : base("QualityAssuranceJournalHead", b => new QualityAssuranceJournalHeadRow(b), new[] { "Code" },
                "Code", S, "Name", S) { }
            /// <summary>
            /// Detached until AddQualityAssuranceJournalHeadRow is called, and Code must be unique
            /// and non-NULL by then.
            /// </summary>
            public QualityAssuranceJournalHeadRow NewQualityAssuranceJournalHeadRow() { return NewTypedRow(); }
            public void AddQualityAssuranceJournalHeadRow(QualityAssuranceJournalHeadRow row) { Rows.Add(row); }
        }

        public class QualityAssuranceJournalHeadRow : BxRow
        {
            internal QualityAssuranceJournalHeadRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
        }

        public class ReceiptFromProductionByOrUfProductLineRequestDataTable : BxTable<ReceiptFromProductionByOrUfProductLineRequestRow>
        {
            /// <summary>
            /// Keyless request list. The rejected flag reads false when NULL, and the quantity and
            /// unit price each read as 0 when NULL.
            /// </summary>
            public ReceiptFromProductionByOrUfProductLineRequestDataTable() : base("ReceiptFromProductionByOrUfProductLineRequest", b => new ReceiptFromProductionByOrUfProductLineRequestRow(b), null,
                "Code", S, "Name", S, "ProductCodeTrans", S, "WarehouseTrans", S, "QuantityTrans", D, "RejectedTrans", B, "AccountCodeTrans", S, "UnitPriceTrans", D) { }
            public ReceiptFromProductionByOrUfProductLineRequestRow NewReceiptFromProductionByOrUfProductLineRequestRow() { return NewTypedRow(); }
            public void AddReceiptFromProductionByOrUfProductLineRequestRow(ReceiptFromProductionByOrUfProductLineRequestRow row) { Rows.Add(row); }
        }

        public class ReceiptFromProductionByOrUfProductLineRequestRow : BxRow
        {
            internal ReceiptFromProductionByOrUfProductLineRequestRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string ProductCodeTrans { get { return S("ProductCodeTrans"); } set { Set("ProductCodeTrans", value); } }
            public string WarehouseTrans { get { return S("WarehouseTrans"); } set { Set("WarehouseTrans", value); } }
            public decimal QuantityTrans { get { return D("QuantityTrans"); } set { Set("QuantityTrans", value); } }
            /// <summary>
            /// NULL reads as false, so a row whose flag was never set counts as not rejected.
            /// </summary>
            public bool RejectedTrans { get { return B("RejectedTrans"); } set { Set("RejectedTrans", value); } }
            public string AccountCodeTrans { get { return S("AccountCodeTrans"); } set { Set("AccountCodeTrans", value); } }
            /// <summary>
            /// A NULL unit price reads as 0, the same as a stored zero price.
            /// </summary>
            public decimal UnitPriceTrans { get { return D("UnitPriceTrans"); } set { Set("UnitPriceTrans", value); } }
        }

        public class ReceiptFromProductionMainProductLineRequestDataTable : BxTable<ReceiptFromProductionMainProductLineRequestRow>
        {
            /// <summary>
            /// Keyless request list that points at its order through an int number rather than a
            /// code, plus two flags.
            /// </summary>
            public ReceiptFromProductionMainProductLineRequestDataTable() : base("ReceiptFromProductionMainProductLineRequest", b => new ReceiptFromProductionMainProductLineRequestRow(b), null,
                "Code", S, "Name", S, "ProductionOrderDocNumTrans", I, "WarehouseTrans", S, "QuantityTrans", D, "RejectedTrans", B, "IsFromOutsourcingTrans", B) { }
            public ReceiptFromProductionMainProductLineRequestRow NewReceiptFromProductionMainProductLineRequestRow() { return NewTypedRow(); }
            public void AddReceiptFromProductionMainProductLineRequestRow(ReceiptFromProductionMainProductLineRequestRow row) { Rows.Add(row); }
        }

        public class ReceiptFromProductionMainProductLineRequestRow : BxRow
        {
            internal ReceiptFromProductionMainProductLineRequestRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            /// <summary>
            /// A NULL order number reads as NULL_Int, not 0.
            /// </summary>
            public int ProductionOrderDocNumTrans { get { return I("ProductionOrderDocNumTrans"); } set { Set("ProductionOrderDocNumTrans", value); } }
            public string WarehouseTrans { get { return S("WarehouseTrans"); } set { Set("WarehouseTrans", value); } }
            public decimal QuantityTrans { get { return D("QuantityTrans"); } set { Set("QuantityTrans", value); } }
            public bool RejectedTrans { get { return B("RejectedTrans"); } set { Set("RejectedTrans", value); } }
            /// <summary>
            /// Both flags read false when NULL.
            /// </summary>
            public bool IsFromOutsourcingTrans { get { return B("IsFromOutsourcingTrans"); } set { Set("IsFromOutsourcingTrans", value); } }
        }

        public class ResourceAllocationDataTable : BxTable<ResourceAllocationRow>
        {
            /// <summary>
            /// Keyed on Code. ProductionOrderOperationID is a plain string column exposed as a
            /// DataColumn for filtering.
            /// </summary>
            public ResourceAllocationDataTable() : base("ResourceAllocation", b => new ResourceAllocationRow(b), new[] { "Code" },
                "Code", S, "Name", S, "ProductionOrderOperationID", S, "OperationState", I, "BookedSetup", D, "BookedJob", D, "BookedTeardown", D, "BookedCompletedQuantity", D, "BookedRejectedQuantity", D) { }
            public DataColumn CodeColumn { get { return Column("Code"); } }
            public DataColumn ProductionOrderOperationIDColumn { get { return Column("ProductionOrderOperationID"); } }
            public ResourceAllocationRow NewResourceAllocationRow() { return NewTypedRow(); }
            public void AddResourceAllocationRow(ResourceAllocationRow row) { Rows.Add(row); }
            /// <summary>
            /// Rows.Remove takes the row out of the table at once rather than marking it Deleted.
            /// The table then keeps no pending deletion for it, and the detached row must not be
            /// used as a member of the table afterwards.
            /// </summary>
            public void RemoveResourceAllocationRow(ResourceAllocationRow row) { Rows.Remove(row); }
        }

        public class ResourceAllocationRow : BxRow
        {
            internal ResourceAllocationRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string ProductionOrderOperationID { get { return S("ProductionOrderOperationID"); } set { Set("ProductionOrderOperationID", value); } }
            /// <summary>
            /// Read through E, so a NULL state reads as 0 cast to VVOperationResourceStateEnum.
            /// </summary>
            public VVOperationResourceStateEnum OperationState { get { return (VVOperationResourceStateEnum)E("OperationState"); } set { Set("OperationState", (int)value); } }
            /// <summary>
            /// The booked values are decimals that read as 0 when NULL.
            /// </summary>
            public decimal BookedSetup { get { return D("BookedSetup"); } set { Set("BookedSetup", value); } }
            public decimal BookedJob { get { return D("BookedJob"); } set { Set("BookedJob", value); } }
            public decimal BookedTeardown { get { return D("BookedTeardown"); } set { Set("BookedTeardown", value); } }
            public decimal BookedCompletedQuantity { get { return D("BookedCompletedQuantity"); } set { Set("BookedCompletedQuantity", value); } }
            public decimal BookedRejectedQuantity { get { return D("BookedRejectedQuantity"); } set { Set("BookedRejectedQuantity", value); } }
        }

        public class StockTransferLineRequestDataTable : BxTable<StockTransferLineRequestRow>
        {
            /// <summary>
            /// Keyless request list with only an item code and a quantity beyond Code and Name.
            /// </summary>
            public StockTransferLineRequestDataTable() : base("StockTransferLineRequest", b => new StockTransferLineRequestRow(b), null,
                "Code", S, "Name", S, "ItemCodeTrans", S, "QuantityTrans", D) { }
            public StockTransferLineRequestRow NewStockTransferLineRequestRow() { return NewTypedRow(); }
            public void AddStockTransferLineRequestRow(StockTransferLineRequestRow row) { Rows.Add(row); }
        }

        public class StockTransferLineRequestRow : BxRow
        {
            internal StockTransferLineRequestRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            public string ItemCodeTrans { get { return S("ItemCodeTrans"); } set { Set("ItemCodeTrans", value); } }
            /// <summary>
            /// A NULL quantity reads as 0.
            /// </summary>
            public decimal QuantityTrans { get { return D("QuantityTrans"); } set { Set("QuantityTrans", value); } }
        }

        public class BXConfigDataTable : BxTable<BXConfigRow>
        {
            /// <summary>
            /// Keyed on Code, with a string Value. Rows.Find(code) returns the row, to be cast to
            /// BXConfigRow, or null when the code is absent.
            /// </summary>
            public BXConfigDataTable() : base("BXConfig", b => new BXConfigRow(b), new[] { "Code" },
                "Code", S, "Value", S) { }
            public DataColumn CodeColumn { get { return Column("Code"); } }
            public BXConfigRow NewBXConfigRow() { return NewTypedRow(); }
            public void AddBXConfigRow(BXConfigRow row) { Rows.Add(row); }
        }

        public class BXConfigRow : BxRow
        {
            internal BXConfigRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            /// <summary>
            /// A NULL value reads as null. An empty string is stored as a value and reads back
            /// unchanged.
            /// </summary>
            public string Value { get { return S("Value"); } set { Set("Value", value); } }
        }

        public class UserQueryDataTable : BxTable<UserQueryRow>
        {
            /// <summary>
            /// Keyed on Code. Name and Category are not unique, and they are exposed as columns for
            /// filtering or sorting.
            /// </summary>
            public UserQueryDataTable() : base("UserQuery", b => new UserQueryRow(b), new[] { "Code" },
                "Code", S, "Name", S, "Category", S, "QueryText", S) { }
            /// <summary>
            /// Category has no row property, so it is read through CategoryColumn with the row
            /// indexer, where a NULL comes back as DBNull.Value.
            /// </summary>
            public DataColumn NameColumn { get { return Column("Name"); } }
            public DataColumn CategoryColumn { get { return Column("Category"); } }
            public UserQueryRow NewUserQueryRow() { return NewTypedRow(); }
            public void AddUserQueryRow(UserQueryRow row) { Rows.Add(row); }
        }

        public class UserQueryRow : BxRow
        {
            internal UserQueryRow(DataRowBuilder builder) : base(builder) { }
            public string Code { get { return S("Code"); } set { Set("Code", value); } }
            public string Name { get { return S("Name"); } set { Set("Name", value); } }
            /// <summary>
            /// A NULL query text reads as null. Writing null stores NULL.
            /// </summary>
            public string QueryText { get { return S("QueryText"); } set { Set("QueryText", value); } }
        }
    }
}
