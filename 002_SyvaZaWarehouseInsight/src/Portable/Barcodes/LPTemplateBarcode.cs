/*
 * Holds a license plate template name taken from the scan and uppercased.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class LPTemplateBarcode : Barcode
    {
        public string TemplateName { get; set; }

        public LPTemplateBarcode(string barcode)
            : base(barcode)
        {
            TemplateName = barcode.ToUpper();
        }
    }
}
