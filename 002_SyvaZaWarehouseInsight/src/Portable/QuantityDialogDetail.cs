/*
 * Holds the item barcode, line unit of measure and the total, handled and still-to-handle
 * quantities for a quantity dialog.
 */
using SyvaZa.WarehouseInsight.Portable.Barcodes;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class QuantityDialogDetail
    {
        public ItemBarcode ItemBC { get; set; }
        public decimal TotalQuantity { get; set; }
        public decimal HandledQuantity { get; set; }
        public decimal QuantityToHandle { get; set; }
        public string LineUOM { get; set; }
    }
}
