/*
 * Splits a badge scan on spaces into a badge type, a name and an optional password.
 */
namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class BadgeBarcode : Barcode
    {
        public enum BadgeType
        {
            Windows = 0,
            User
        }

        public BadgeType Type { get; set; }
        public string Name { get; set; } = "";
        public string Password { get; set; } = "";

        /// <summary>
        /// A first part of exactly "0" gives Windows, and anything else gives User. Example: "1 abc
        /// xyz" yields User, Name "abc" and Password "xyz". With more than three parts, Name and
        /// Password stay empty.
        /// </summary>
        public BadgeBarcode(string barcode)
            : base(barcode)
        {
            string[] parts = barcode.Split(' ');
            Type = parts[0].Trim().Equals("0") ? BadgeType.Windows : BadgeType.User;
            if (parts.Length == 3)
            {
                Name = parts[1].Trim();
                Password = parts[2].Trim();
            }
            else if (parts.Length == 2)
            {
                Name = parts[1].Trim();
            }
        }
    }
}
