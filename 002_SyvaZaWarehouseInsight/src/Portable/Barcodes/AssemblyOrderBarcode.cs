/*
 * Holds an assembly order number taken from the scan and uppercased in the constructor.
 * DocumentNumber is an alias that reads and writes AssemblyNumber.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class AssemblyOrderBarcode : DocumentBarcode
    {
        public override string DocumentNumber { get { return AssemblyNumber; } set { AssemblyNumber = value; } }
        public string AssemblyNumber { get; set; }

        public AssemblyOrderBarcode(string barcode)
            : base(barcode)
        {
            AssemblyNumber = barcode.ToUpper();
        }
    }
}
