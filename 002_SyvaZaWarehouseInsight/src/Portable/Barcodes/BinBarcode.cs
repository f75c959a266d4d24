/*
 * Holds a bin code from a prefixed bin scan, uppercased as it arrives.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class BinBarcode : Barcode
    {
        public string BinNumber { get; set; }

        public BinBarcode(string barcode)
            : base(barcode)
        {
            BinNumber = barcode.ToUpper();
        }
    }
}
