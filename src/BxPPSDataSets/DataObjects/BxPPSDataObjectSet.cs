using System.Collections.Generic;
using System.Data;

namespace BxPPSDataSets.DataObjects.BxPPSDataObjectSet
{
    // The object rows are the rows of their typed tables, so no property is written twice; the
    // lists hold them with the finders the module calls.

    public class ProductionOrdersObjectRow : BxPPSDataSet.ProductionOrdersRow
    {
        internal ProductionOrdersObjectRow(DataRowBuilder builder) : base(builder) { }
    }

    public class ProductionOrdersObjectList : List<ProductionOrdersObjectRow>
    {
        public ProductionOrdersObjectRow FindByDocEntry(int docEntry)
        {
            return Find(r => r.AbsoluteEntrySBO == docEntry);
        }
    }

    public class ProductionOrders_LinesObjectRow : BxPPSDataSet.ProductionOrders_LinesRow
    {
        internal ProductionOrders_LinesObjectRow(DataRowBuilder builder) : base(builder) { }
    }

    public class ProductionOrders_LinesObjectList : List<ProductionOrders_LinesObjectRow>
    {
        public ProductionOrders_LinesObjectRow FindRowByBxID(string bxID)
        {
            return Find(r => r.BxID == bxID);
        }
    }

    public class ProductionOrderOperationObjectRow : BxPPSDataSet.ProductionOrderOperationRow
    {
        internal ProductionOrderOperationObjectRow(DataRowBuilder builder) : base(builder) { }
    }

    public class ProductionOrderOperationObjectList : List<ProductionOrderOperationObjectRow>
    {
        /// <summary>
        /// Copies every row, with all its columns and its row state, into the given table.
        /// </summary>
        public void SaveToDataTableWithAllProperties(BxPPSDataSet.ProductionOrderOperationDataTable table)
        {
            foreach (ProductionOrderOperationObjectRow row in this) table.ImportRow(row);
        }
    }
}
