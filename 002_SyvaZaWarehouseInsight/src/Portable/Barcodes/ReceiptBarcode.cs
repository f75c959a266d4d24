/*
 * Holds a warehouse receipt number from the scan, uppercased. DocumentNumber reads and writes
 * ReceiptNumber.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class ReceiptBarcode : DocumentBarcode
    {
        public string ReceiptNumber { get; set; }

        public override string DocumentNumber { get { return ReceiptNumber; } set { ReceiptNumber = value; } }

        public ReceiptBarcode(string barcode)
            : base(barcode)
        {
            ReceiptNumber = barcode.ToUpper();
        }
    }
}
