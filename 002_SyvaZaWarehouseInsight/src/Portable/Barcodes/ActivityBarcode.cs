/*
 * Parses a warehouse activity scan made of a number, a space and a numeric type code. The number
 * is uppercased into ActivityNumber and the code becomes an ActivityType. DocumentNumber reads and
 * writes the same ActivityNumber.
 */
using System;
using SyvaZa.WarehouseInsight.Portable.Utilities;

namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class ActivityBarcode : DocumentBarcode
    {
        public enum ActivityType
        {
            NONE = 0,
            PUT_AWAY = 1,
            PICK = 2,
            MOVE = 3,
            INVENTORY_PUT_AWAY = 4,
            INVENTORY_PICK = 5,
            INVENTORY_MOVE = 6
        }
        public string ActivityNumber { get; set; }
        public ActivityType WhseActivityType { get; set; }
        public int WhseActivityTypeInt { get { return (int)WhseActivityType; } }
        public override string DocumentNumber { get { return ActivityNumber; } set { ActivityNumber = value; } }

        /// <summary>
        /// Example: "wpk01 2" gives ActivityNumber "WPK01" and type PICK. Fewer than two
        /// space-separated parts throws FormatException, and so does a non-numeric or empty second
        /// part, for instance from a double space. The integer is cast without a range check, and
        /// any parts after the second are ignored.
        /// </summary>
        public ActivityBarcode(string barcode)
            : base(barcode)
        {
            string[] parts = barcode.Split(' ');
            // The base constructor has already set ActivityNumber to the whole string through the
            // DocumentNumber override, so it is reset here.
            ActivityNumber = string.Empty;
            if (parts.Length > 1)
            {
                ActivityNumber = parts[0].ToUpper();
                WhseActivityType = (ActivityType)Convert.ToInt32(parts[1]);
            }
            else
            {
                throw new FormatException(string.Format("Invalid activity barcode [{0}]", barcode));
            }
        }
    }
}
