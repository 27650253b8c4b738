-- The company database tables of the production planning module and the ERP tables it reads.
-- A table is named as its typed DataTable in BxPPSDataSet, a column as its DataColumn.

CREATE TABLE "BXConfig" (
    "Code" text,
    "Value" text,
    PRIMARY KEY ("Code")
);

CREATE TABLE "ItemPrices" (
    "ItemCodeSBO" text,
    "PriceListNoSBO" integer,
    "PriceSBO" numeric,
    "CurrencySBO" text,
    PRIMARY KEY ("ItemCodeSBO", "PriceListNoSBO")
);

CREATE TABLE "ItemWarehouses" (
    "ItemCodeSBO" text,
    "WarehouseCodeSBO" text,
    "WIPAccountSBO" text,
    PRIMARY KEY ("ItemCodeSBO", "WarehouseCodeSBO")
);

CREATE TABLE "Items" (
    "ItemCodeSBO" text,
    "ManageBatchNumbersSBO" boolean,
    "ManageSerialNumbersSBO" boolean,
    "ProcurementMethodSBO" integer,
    "AvgStdPriceSBO" numeric,
    PRIMARY KEY ("ItemCodeSBO")
);

CREATE TABLE "PDCBooking" (
    "Code" text,
    "Name" text,
    "EmployeeID" integer,
    "AllocationCode" text,
    "WorkCenter" text,
    "ProductionOrderDocEntry" integer,
    "ProductionOrderDocLine" integer,
    "ProductionOrderDocNum" integer,
    "ProductionOrderID" text,
    "ProductionOrderOperationID" text,
    "OperationCode" text,
    "PostingCode" integer,
    "PostingDate" timestamp,
    "PostingTime" integer,
    "CompletedQuantity" numeric,
    "RejectedQuantity" numeric,
    "MachineDuration" numeric,
    "PersonDuration" numeric,
    "NeedsApproval" boolean,
    "IsApproved" boolean,
    "InventoryProcessState" integer,
    "InventoryProcessDate" timestamp,
    "InventoryProcessTime" integer,
    "InventoryProcessError" text,
    "InventoryProcessRetryNumber" integer,
    PRIMARY KEY ("Code")
);

CREATE TABLE "PDCMaterialQuantities" (
    "Code" text,
    "Name" text,
    "BookingCode" text,
    "MaterialCode" text,
    "MaterialType" integer,
    "UsedQuantity" numeric,
    "ProductionOrderMaterialLineID" text,
    "ProductionOrderOperationID" text,
    "ProdOrderDocEntry" integer,
    "ProdOrderDocNum" integer,
    "ProdOrderDocLine" integer,
    PRIMARY KEY ("Code")
);

CREATE TABLE "PDCOperationParameters" (
    "Code" text,
    "Name" text,
    "PDCBookingCode" text,
    PRIMARY KEY ("Code")
);

CREATE TABLE "PDCProductQuantities" (
    "Code" text,
    "Name" text,
    "BookingCode" text,
    "ProductCode" text,
    "ProductType" integer,
    "CompletedQuantity" numeric,
    "RejectedQuantity" numeric,
    "ProductionOrderProductLineID" text,
    "ProductionOrderOperationID" text,
    "ProdOrderDocEntry" integer,
    "ProdOrderDocNum" integer,
    PRIMARY KEY ("Code")
);

CREATE TABLE "PDCSerialBatch" (
    "Code" text,
    "Name" text,
    "BookingCode" text,
    "ItemCode" text,
    "SerialBatchNo" text,
    "Quantity" numeric,
    "IsForMaterial" boolean,
    "IsRejected" boolean,
    "IsSerialNumber" boolean,
    "ProductionOrderOperationID" text,
    "WorkCenter" text,
    PRIMARY KEY ("Code")
);

CREATE TABLE "PriceList" (
    "PriceListNoSBO" integer,
    "PriceListNameSBO" text,
    PRIMARY KEY ("PriceListNoSBO")
);

CREATE TABLE "ProductTrees_Lines" (
    "Father" text,
    "Code" text,
    "PriceSBO" numeric,
    PRIMARY KEY ("Father", "Code")
);

CREATE TABLE "ProductionOrderOperation" (
    "Code" text,
    "Name" text,
    "ProductionOrderDocEntry" integer,
    "ProductionOrderDocNum" integer,
    "IsOutsourced" boolean,
    "PlannedQuantity" numeric,
    "InHouseQuantity" numeric,
    "State" integer,
    "CompletedQuantity" numeric,
    "RejectedQuantity" numeric,
    "BookedCompletedQuantity" numeric,
    "BookedRejectedQuantity" numeric,
    "BookedSetup" numeric,
    "BookedJob" numeric,
    "BookedTeardown" numeric,
    PRIMARY KEY ("Code")
);

CREATE TABLE "ProductionOrders" (
    "AbsoluteEntrySBO" integer,
    "DocumentNumberSBO" integer,
    "ItemNoSBO" text,
    "BxID" text,
    "WarehouseSBO" text,
    "RejectedWarehouse" text,
    "BaseQuantity" numeric,
    "MilestoneGroup" integer,
    "MilestoneType" integer,
    PRIMARY KEY ("AbsoluteEntrySBO")
);

CREATE TABLE "ProductionOrders_Lines" (
    "BxID" text,
    "DocEntry" integer,
    "LineNumberSBO" integer,
    "VisualOrderSBO" integer,
    "ItemNoSBO" text,
    "WarehouseSBO" text,
    "RejectedWarehouse" text,
    "DistributionRuleSBO" text,
    "BaseQuantitySBO" numeric,
    "RowType" integer,
    "MilestoneGroup" integer,
    "MilestoneType" integer,
    "CompletedQuantity" numeric,
    "RejectedQuantity" numeric,
    "CompletedOutsourcedQuantity" numeric,
    "RejectedOutsourcedQuantity" numeric,
    PRIMARY KEY ("BxID")
);

CREATE TABLE "PurchaseOrderLineExtension" (
    "Code" text,
    "Name" text,
    "PurchaseOrderDocNum" integer,
    "ProductionOrderOperationLineID" text,
    PRIMARY KEY ("Code")
);

CREATE TABLE "PurchaseOrderLineMaterials" (
    "Code" text,
    "Name" text,
    "PurchaseOrderLineExtensionCode" text,
    "MaterialCode" text,
    "ProductionOrderMaterialLineID" text,
    "QuantityTransfered" numeric,
    "QuantityDelivered" numeric,
    PRIMARY KEY ("Code")
);

CREATE TABLE "PurchaseOrderLineProducts" (
    "Code" text,
    "Name" text,
    "PurchaseOrderLineExtensionCode" text,
    "ProductCode" text,
    "ProductType" integer,
    "ProductionOrderProductLineID" text,
    "ProductionOrderOperationID" text,
    PRIMARY KEY ("Code")
);

CREATE TABLE "PurchaseOrders_Lines" (
    "DocEntrySBO" integer,
    "LineNumSBO" integer,
    "ItemCodeSBO" text,
    PRIMARY KEY ("DocEntrySBO", "LineNumSBO")
);

CREATE TABLE "PurchaseOrders_TextLines" (
    "DocEntry" integer,
    "LineSeqSBO" integer,
    "LineTextSBO" text,
    PRIMARY KEY ("DocEntry", "LineSeqSBO")
);

CREATE TABLE "QualityAssuranceJournal" (
    "Code" text,
    "Name" text,
    "QAJournalHeadCode" text,
    PRIMARY KEY ("Code")
);

CREATE TABLE "QualityAssuranceJournalHead" (
    "Code" text,
    "Name" text,
    PRIMARY KEY ("Code")
);

CREATE TABLE "ResourceAllocation" (
    "Code" text,
    "Name" text,
    "ProductionOrderOperationID" text,
    "OperationState" integer,
    "BookedSetup" numeric,
    "BookedJob" numeric,
    "BookedTeardown" numeric,
    "BookedCompletedQuantity" numeric,
    "BookedRejectedQuantity" numeric,
    PRIMARY KEY ("Code")
);

CREATE TABLE "UserQuery" (
    "Code" text,
    "Name" text,
    "Category" text,
    "QueryText" text,
    PRIMARY KEY ("Code")
);

CREATE SEQUENCE "BxPPSSequence";
