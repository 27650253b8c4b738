/*
 * Holds the planning module's tables, mostly through the single shared instance Me, whose get-only
 * properties each keep one table created with the dataset. The New... methods hand out fresh,
 * empty tables that the caller owns instead. Two nested partial table classes add a lookup by
 * primary key and one by a pair of codes. The enums name the module's integer codes, and small
 * helper classes convert between an enum and its number.
 */
using System;
using System.Data;

namespace BxPPSDataSets
{
    /// <summary>
    /// The typed DataSet of the production planning module: the module's own tables, the ERP tables
    /// it reads and the request tables that carry document lines to the DAL. A table with a
    /// primary key is stored under its TableName; columns ending in "Trans" are never stored.
    /// </summary>
    public partial class BxPPSDataSet : DataSet
    {
        /// <summary>
        /// Created once, when the class is first used, and never replaced. Every caller of Me
        /// therefore works on the same table objects: rows one caller leaves in, say, Items are
        /// what the next caller finds there. A dataset built with new gets its own tables, and its
        /// get-only properties always return those same objects.
        /// </summary>
        public static readonly BxPPSDataSet Me = new BxPPSDataSet();

        public GoodsIssueDataTable GoodsIssue { get; } = new GoodsIssueDataTable();
        public ItemsDataTable Items { get; } = new ItemsDataTable();
        public ItemPricesDataTable ItemPrices { get; } = new ItemPricesDataTable();
        public PDCBookingDataTable PDCBooking { get; } = new PDCBookingDataTable();
        public PDCMaterialQuantitiesDataTable PDCMaterialQuantities { get; } = new PDCMaterialQuantitiesDataTable();
        public PDCOperationParametersDataTable PDCOperationParameters { get; } = new PDCOperationParametersDataTable();
        public PDCProductQuantitiesDataTable PDCProductQuantities { get; } = new PDCProductQuantitiesDataTable();
        public PDCSerialBatchDataTable PDCSerialBatch { get; } = new PDCSerialBatchDataTable();
        public PriceListDataTable PriceList { get; } = new PriceListDataTable();
        public ProductTrees_LinesDataTable ProductTrees_Lines { get; } = new ProductTrees_LinesDataTable();
        public ProductionOrderOperationDataTable ProductionOrderOperation { get; } = new ProductionOrderOperationDataTable();
        public ProductionOrdersDataTable ProductionOrders { get; } = new ProductionOrdersDataTable();
        public ProductionOrders_LinesDataTable ProductionOrders_Lines { get; } = new ProductionOrders_LinesDataTable();
        public PurchaseOrderLineExtensionDataTable PurchaseOrderLineExtension { get; } = new PurchaseOrderLineExtensionDataTable();
        public PurchaseOrderLineMaterialsDataTable PurchaseOrderLineMaterials { get; } = new PurchaseOrderLineMaterialsDataTable();
        public PurchaseOrderLineProductsDataTable PurchaseOrderLineProducts { get; } = new PurchaseOrderLineProductsDataTable();
        public PurchaseOrders_LinesDataTable PurchaseOrders_Lines { get; } = new PurchaseOrders_LinesDataTable();
        public PurchaseOrders_TextLinesDataTable PurchaseOrders_TextLines { get; } = new PurchaseOrders_TextLinesDataTable();
        public ResourceAllocationDataTable ResourceAllocation { get; } = new ResourceAllocationDataTable();
        public BXConfigDataTable BXConfig { get; } = new BXConfigDataTable();
        public UserQueryDataTable UserQuery { get; } = new UserQueryDataTable();

        /// <summary>
        /// Every call returns a brand-new empty table, separate from the property of the same type.
        /// Two calls to NewPDCBookingDataTable() give two different tables, and neither of them is
        /// the PDCBooking property's table.
        /// </summary>
        public GoodsIssueLineRequestDataTable NewGoodsIssueLineRequestDataTable() { return new GoodsIssueLineRequestDataTable(); }
        public IssueForProductionLineRequestDataTable NewIssueForProductionLineRequestDataTable() { return new IssueForProductionLineRequestDataTable(); }
        public IssueReceiptLineSerialBatchRequestDataTable NewIssueReceiptLineSerialBatchRequestDataTable() { return new IssueReceiptLineSerialBatchRequestDataTable(); }
        public PDCBookingDataTable NewPDCBookingDataTable() { return new PDCBookingDataTable(); }
        public PDCMaterialQuantitiesDataTable NewPDCMaterialQuantitiesDataTable() { return new PDCMaterialQuantitiesDataTable(); }
        public PDCProductQuantitiesDataTable NewPDCProductQuantitiesDataTable() { return new PDCProductQuantitiesDataTable(); }
        public PDCSerialBatchDataTable NewPDCSerialBatchDataTable() { return new PDCSerialBatchDataTable(); }
        public ProductionOrderOperationDataTable NewProductionOrderOperationDataTable() { return new ProductionOrderOperationDataTable(); }
        public PurchaseOrderLineProductsDataTable NewPurchaseOrderLineProductsDataTable() { return new PurchaseOrderLineProductsDataTable(); }
        public ReceiptFromProductionByOrUfProductLineRequestDataTable NewReceiptFromProductionByOrUfProductLineRequestDataTable() { return new ReceiptFromProductionByOrUfProductLineRequestDataTable(); }
        public ReceiptFromProductionMainProductLineRequestDataTable NewReceiptFromProductionMainProductLineRequestDataTable() { return new ReceiptFromProductionMainProductLineRequestDataTable(); }
        public ResourceAllocationDataTable NewResourceAllocationDataTable() { return new ResourceAllocationDataTable(); }

        /// <summary>
        /// Removes all rows and then disposes the table, and a null table fails at Clear. The table
        /// reference is passed by value, so the caller's variable still points at the disposed
        /// table afterwards.
        /// </summary>
        public static void ClearDisposeNullDataTable(DataTable table)
        {
            table.Clear();
            table.Dispose();
        }

        public partial class ItemsDataTable
        {
            /// <summary>
            /// Rows.Find searches on the table's primary key, so the table needs a key of exactly
            /// one column; without a key Find throws MissingPrimaryKeyException. A code with no row
            /// gives null.
            /// </summary>
            public ItemsRow FindByItemCode(string itemCode)
            {
                return (ItemsRow)Rows.Find(itemCode);
            }
        }

        public partial class PurchaseOrderLineMaterialsDataTable
        {
            /// <summary>
            /// Walks the rows in order and returns the first whose extension code and material code
            /// both equal the arguments, compared ordinally and case-sensitively. Later duplicates
            /// are never reached, and null means no row matched.
            /// </summary>
            public PurchaseOrderLineMaterialsRow FindRowByPuOLineExtCodeAndItemCode(string purchaseOrderLineExtCode, string itemCode)
            {
                foreach (PurchaseOrderLineMaterialsRow row in this)
                {
                    if (row.PurchaseOrderLineExtensionCode == purchaseOrderLineExtCode && row.MaterialCode == itemCode) return row;
                }
                return null;
            }
        }

        #region Enums

        public enum VVBOMRowTypeEnum { Material = 0, Byproduct = 1, IntermediateProduct = 2 }

        public enum VVMilestoneTypeEnum { None = 0, Material = 1, WipMaterialOutput = 2, Product = 3 }

        public enum VVOperationLineStateEnum { Open = 0, InProgress = 1, Closed = 2 }

        public enum VVOperationResourceStateEnum { NEW = 0, IN_SETUP = 1, IN_JOB = 2, IN_TEARDOWN = 3, PAUSED = 4, CLOSED = 5 }

        /// <summary>
        /// VVPDCPostingCode.ToInt hands on the numbers, not the names, so a member's value must not
        /// change. In the numbered names the prefix is the value: _700_ProductionReport_Full is
        /// 700.
        /// </summary>
        public enum VVPDCPostingCodeEnum
        {
            StartJob = 1, StartBreak = 2, EndJob = 3, Cancel = 4, StafetteTransfer = 5,
            _300_ProductionReportFinal_Machine = 300, _310_ProductionReport_EndTime = 310, _311_ProductionReport_EndTime = 311,
            _400_ReportFinal_Labour = 400, _401_ReportClockIn_Labour = 401,
            _500_ProductionReport_LabourDuration = 500, _501_ProductionReport_LabourDuration = 501,
            _690_FinalReport = 690, _700_ProductionReport_Full = 700,
            MachineWaitForUserConfirmation = 901, MachineReady = 902, MachineFinished = 903, MachinePause = 904, MachineClose = 905
        }

        public enum VVPDCProcessStateEnum { Open = 0, Done = 1, Error = 2 }

        public enum VVPDCTransactionTypeEnum { None = 0 }

        /// <summary>
        /// There is no member for 0, so default(VVProcurementMethodEnum), as in a new field, is an
        /// unnamed 0 and neither Buy nor Make.
        /// </summary>
        public enum VVProcurementMethodEnum { Buy = 1, Make = 2 }

        /// <summary>
        /// The names the files use for one product type are aliases of one value.
        /// </summary>
        public enum VVProductTypeEnum
        {
            /// <summary>
            /// Because aliases share a number, a switch may use only one label per value: case
            /// MainProduct and case Main together do not compile. ToString on 1 may give any of its
            /// three names. There is no member for 0.
            /// </summary>
            MainProduct = 1, Main = MainProduct, ProdOrderMain = MainProduct,
            SecondaryProduct = 2, ByProduct = SecondaryProduct, Byproduct = SecondaryProduct,
            IncompleteProduct = 3, UseFactor = IncompleteProduct, IntermediateProduct = IncompleteProduct
        }

        public static class VVPDCPostingCode
        {
            public static int ToInt(VVPDCPostingCodeEnum value) { return (int)value; }
        }

        public static class VVProductType
        {
            public static int ToInt(VVProductTypeEnum value) { return (int)value; }
        }

        public static class VVPDCProcessState
        {
            /// <summary>
            /// Casts without a range check. ToEnum(1) is Done, while ToEnum(7) gives a value 7 that
            /// matches no member and that Enum.IsDefined reports as undefined.
            /// </summary>
            public static VVPDCProcessStateEnum ToEnum(int value) { return (VVPDCProcessStateEnum)value; }
        }

        #endregion
    }
}
