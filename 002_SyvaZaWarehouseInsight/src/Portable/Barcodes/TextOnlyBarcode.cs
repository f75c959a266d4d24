/*
 * Wraps scanned text that was not decoded into anything more specific. It stores only the original
 * string, and Serialize does nothing.
 */
using System.Collections.Generic;

namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public sealed class TextOnlyBarcode : Barcode
    {
        public TextOnlyBarcode(string barcode) : base(barcode)
        {
        }

        public void Serialize(Dictionary<string, object> context)
        {
            // No-Op
        }
    }
}
