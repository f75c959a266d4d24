/*
 * Groups twelve string settings for the common fields of a line, from the quantity fields and line
 * number to bin, shelf, item, variant, lot, serial, unit of measure and expiry, so they can be
 * passed around as one object.
 */
namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter
{
    public class CommonLineFields
    {
        /// <summary>
        /// Leaves every property null, for callers that fill them through the setters.
        /// </summary>
        public CommonLineFields()
        {
        }

        /// <summary>
        /// Arguments come in a different order from the property declarations below, with total
        /// quantity first and then quantity to process and already processed, so positional callers
        /// must follow this parameter list.
        /// </summary>
        public CommonLineFields(string totalQuantityColumn, string quantityToProcessColumn, string quantityAllReadyProcessedColumn, string lineNumberColumn, string binCodeColumn, string shelfNumberColumn, string itemNumberColumn, string variantCodeColumn, string lotNumberColumn, string serialNumberColumn, string unitOfMeasureColumn, string expiryDateColumn)
        {
            TotalQuantityColumn = totalQuantityColumn;
            QuantityToProcessColumn = quantityToProcessColumn;
            QuantityAllReadyProcessedColumn = quantityAllReadyProcessedColumn;
            LineNumberColumn = lineNumberColumn;
            BinCodeColumn = binCodeColumn;
            ShelfNumberColumn = shelfNumberColumn;
            ItemNumberColumn = itemNumberColumn;
            VariantCodeColumn = variantCodeColumn;
            LotNumberColumn = lotNumberColumn;
            SerialNumberColumn = serialNumberColumn;
            UnitOfMeasureColumn = unitOfMeasureColumn;
            ExpiryDateColumn = expiryDateColumn;
        }

        public string QuantityToProcessColumn { get; set; }
        public string QuantityAllReadyProcessedColumn { get; set; }
        public string TotalQuantityColumn { get; set; }
        public string LineNumberColumn { get; set; }
        public string BinCodeColumn { get; set; }
        public string ShelfNumberColumn { get; set; }
        public string ItemNumberColumn { get; set; }
        public string VariantCodeColumn { get; set; }
        public string LotNumberColumn { get; set; }
        public string SerialNumberColumn { get; set; }
        public string UnitOfMeasureColumn { get; set; }
        public string ExpiryDateColumn { get; set; }
    }
}
