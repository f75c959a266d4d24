/*
 * Holds a purchase order number from the scan, uppercased. DocumentNumber reads and writes
 * PurchaseNumber.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class PurchaseBarcode : DocumentBarcode
    {
        public override string DocumentNumber { get { return PurchaseNumber; } set { PurchaseNumber = value; } }
        public string  PurchaseNumber { get; set; }

        public PurchaseBarcode(string barcode)
            : base(barcode)
        {
            PurchaseNumber = barcode.ToUpper();
        }
    }
}
