/*
 * Holds a warehouse shipment number from the scan, uppercased. DocumentNumber reads and writes
 * ShipmentNumber.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class ShipmentBarcode : DocumentBarcode
    {
        public override string DocumentNumber { get { return ShipmentNumber; } set { ShipmentNumber = value; } }
        public string ShipmentNumber { get; set; }

        public ShipmentBarcode(string barcode)
            : base(barcode)
        {
            ShipmentNumber = barcode.ToUpper();
        }
    }
}
