/*
 * Holds an inventory count sheet number, uppercased. DocumentNumber reads and writes SheetNumber.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class CountBarcode : DocumentBarcode
    {
        public override string DocumentNumber { get { return SheetNumber; } set { SheetNumber = value; } }
        public string SheetNumber { get; set; }

        public CountBarcode(string barcode)
            : base(barcode)
        {
            SheetNumber = barcode.ToUpper();
        }
    }
}
