/*
 * Splits a count tag scan at '/' into a bin code and a shelf number, neither of which is
 * uppercased.
 */
using System;

namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class TagBarcode : Barcode
    {
        public string TagBinCode { get; set; }
        public string ShelfNumber { get; set; }

        /// <summary>
        /// Example: "A1/3" gives TagBinCode "A1" and ShelfNumber "3". Without a slash the whole
        /// scan becomes the shelf and TagBinCode stays null. Pieces after a second slash are
        /// ignored.
        /// </summary>
        public TagBarcode(string barcode)
            : base(barcode)
        {
            if (barcode.Contains("/"))
            {
                var barcodes = barcode.Split('/');
                TagBinCode = barcodes[0];
                ShelfNumber = barcodes[1];
            }
            else
            {
                ShelfNumber = barcode;
            }
        }
    }
}
