/*
 * Holds a transfer order number from the scan, uppercased. DocumentNumber reads and writes
 * TransferNumber.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class TransferBarcode : DocumentBarcode
    {
        public override string DocumentNumber { get { return TransferNumber; } set { TransferNumber = value; } }
        public string TransferNumber { get; set; }

        public TransferBarcode(string barcode)
            : base(barcode)
        {
            TransferNumber = barcode.ToUpper();
        }
    }
}
