/*
 * Supplies the module's message texts in English. Fixed messages are read-only properties
 * returning a literal, and messages with values are methods that pass a template and their
 * arguments to one private Format helper. Format always uses the invariant culture, so a decimal
 * such as 9.5 prints as "9.5" whatever the machine's culture.
 */
using System;
using System.Globalization;

namespace BxPPSLocalization
{
    /// <summary>
    /// The module's messages.
    /// </summary>
    public static class L
    {
        public static string QuantityMustBeGreaterThanZero { get { return "Quantity must be greater than zero."; } }
        public static string PDCUserValidationSQL { get { return "PDC user validation SQL:"; } }
        public static string PDCBookingSetInventoryProcessShouldOnlyBeInvokedWithNonNullErrorMessage { get { return "The inventory process error of a PDC booking can only be set with an error message."; } }

        public static string NoPurchaseOrderLineExtensionFoundForFilterFormat(string filter)
        {
            return Format("No purchase order line extension found for filter: {0}", filter);
        }

        public static string MoreThanOnePurchaseOrderLineMaterialFoundForFilterFormat(string filter)
        {
            return Format("More than one purchase order line material found for filter: {0}", filter);
        }

        public static string NoPurchaseOrderLineMaterialFoundForFilterFormat(string filter)
        {
            return Format("No purchase order line material found for filter: {0}", filter);
        }

        /// <summary>
        /// ("A1", 9.5m, 10m) gives "...material A1 add up to 9.5, not to its quantity 10." A
        /// decimal keeps its own scale, so 10.00m would print as 10.00.
        /// </summary>
        public static string SerialBatchQuantityFromUserQueryDoesntMatchMaterialQuantityFormat(string itemCode, decimal sum, decimal quantity)
        {
            return Format("The serial/batch quantities from the user query for material {0} add up to {1}, not to its quantity {2}.", itemCode, sum, quantity);
        }

        public static string SerialBatchQuantityFromUserQueryDoesntMatchProductQuantityFormat(string itemCode, decimal sum, decimal quantity)
        {
            return Format("The serial/batch quantities from the user query for product {0} add up to {1}, not to its quantity {2}.", itemCode, sum, quantity);
        }

        public static string ReceiptFromProductionStockAdjustmentForProductionOrderOperationFormat(int documentNumber)
        {
            return Format("Stock adjustment of the receipt from production for production order {0}", documentNumber);
        }

        public static string OutsourcingStockAdjustmentForProductionOrderOperationFormat(int productionOrderDocNum)
        {
            return Format("Outsourcing stock adjustment for production order {0}", productionOrderDocNum);
        }

        /// <summary>
        /// docNumber1 is inserted as the text it arrives as and docNumber2 as an int. Nothing here
        /// converts or compares the two.
        /// </summary>
        public static string DocNumbersDifferentFormat(string docNumber1, int docNumber2)
        {
            return Format("The production order line belongs to production order {0}, not to the booking's production order {1}.", docNumber1, docNumber2);
        }

        public static string PDCBookingForProductionOrderOperationFormat(int productionOrderDocNum, string productionOrderOperationID)
        {
            return Format("PDC booking for production order {0}, operation {1}", productionOrderDocNum, productionOrderOperationID);
        }

        public static string PDCStockAdjustmentForProductionOrderOperationFormat(int productionOrderDocNum, string productionOrderOperationID)
        {
            return Format("PDC stock adjustment for production order {0}, operation {1}", productionOrderDocNum, productionOrderOperationID);
        }

        /// <summary>
        /// A null argument prints as an empty string, and a template with more placeholders than
        /// arguments throws FormatException. Braces inside an argument, such as a filter, are
        /// printed as they are, since only the template is parsed.
        /// </summary>
        private static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
