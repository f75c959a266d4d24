/*
 * Abstract base of every scan result. It keeps the string its constructor received, which for
 * factory-built objects is the text after the prefix.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public abstract class Barcode
    {
        private string _barcode = "";
        public string OriginalBarcode { get { return _barcode; } set { _barcode = value; } }
        public Barcode(string barcode)
        {
            _barcode = barcode;
        }
    }
}
