/*
 * Holds a sales order number from the scan, uppercased. DocumentNumber reads and writes
 * SalesNumber.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class SalesBarcode : DocumentBarcode
    {
        public override string DocumentNumber { get { return SalesNumber; } set { SalesNumber = value; } }
        public string SalesNumber { get; set; }

        public SalesBarcode(string barcode)
            : base(barcode)
        {
            SalesNumber = barcode.ToUpper();
        }
    }
}
