/*
 * Parses a production order scan made of an order number, a line number, and then optional tagged
 * fields for operation, serial and lot.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    class ProductionBarcode : DocumentBarcode
    {
        public override string DocumentNumber { get { return ProdOrderNumber; } set { ProdOrderNumber = value; } }
        public string ProdOrderNumber { get; set; }
        public int ProdOrderLineNumber { get; set; }
        public string Operation { get; set; }

        public string SerialNumber { get; set; }
        public string LotNumber { get; set; }
        /// <summary>
        /// A field counts as tracked only when the scan supplied a non-empty value for it.
        /// </summary>
        public bool SerialTracked { get { return !string.IsNullOrEmpty(SerialNumber); } }
        public bool LotTracked { get { return !string.IsNullOrEmpty(LotNumber); } }

        public ProductionBarcode(string barcode) : base(barcode)
        {
            var parts = barcode.Split(' ');
            try
            {
                ProdOrderNumber = parts[0].ToUpper();
                ProdOrderLineNumber = System.Convert.ToInt32(parts[1]);

                for (int i = 2; i < parts.Length; i++)
                {
                    var part = parts[i];
                    var type = part.Substring(0, 2).ToLower();
                    var data = part.Substring(3).ToUpper();
                    switch (type)
                    {
                        case "op":
                            Operation = data;
                            break;
                        case "sn":
                            SerialNumber = data;
                            break;
                        case "ln":
                            LotNumber = data;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch
            {
                throw new System.Exception(string.Format("Invalid Prod. Order Barcode: {0}", barcode));
            }
        }
    }
}
