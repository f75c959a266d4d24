/*
 * Carries what the quantity entry dialog returns: serial and lot numbers, expiry date, quantity in
 * the user's unit, unit of measure, label count and the dialog result.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using System;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class EnterQuantityDialogResult
    {
        public string SerialNumber { get; set; }
        public string LotNumber { get; set; }
        public DateTime ExpirationDate { get; set; }
        /// <summary>
        /// Gives an empty string when ExpirationDate equals ConfigManager.Instance.MinDate, so that
        /// value shows as blank; any other date uses the default ToString() form of the current
        /// culture.
        /// </summary>
        public string ExpirationDateString
        {
            get
            {
                if (ExpirationDate.Equals(ConfigManager.Instance.MinDate))
                {
                    return "";
                }
                return ExpirationDate.ToString();
            }
        }

        public decimal QuantityUserUOM { get; set; }
        public string UnitOfMeasure { get; set; }
        public int NumberOfLabels { get; set; }
        public DialogResult DialogResult { get; set; }

        /// <summary>
        /// Leaves the strings null and ExpirationDate at default(DateTime).
        /// </summary>
        public EnterQuantityDialogResult()
        {
        }

        public EnterQuantityDialogResult(string serialNumber, string lotNumber, DateTime expiryDate, decimal valueUserUOM, string uom, int numLabels, DialogResult result)
        {
            SerialNumber = serialNumber;
            LotNumber = lotNumber;
            ExpirationDate = expiryDate;
            QuantityUserUOM = valueUserUOM;
            UnitOfMeasure = uom;
            NumberOfLabels = numLabels;
            DialogResult = result;
        }
    }
}
