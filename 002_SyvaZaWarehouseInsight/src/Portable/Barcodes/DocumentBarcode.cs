/*
 * Base for scans that carry a single document number. The constructor's call to the virtual setter
 * runs any override before the derived constructor body, so overrides first receive the raw
 * string.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class DocumentBarcode : Barcode
    {
        public virtual string DocumentNumber { get; set; }

        public DocumentBarcode(string barcode)
            : base(barcode)
        {
            DocumentNumber = barcode;
        }
    }
}
