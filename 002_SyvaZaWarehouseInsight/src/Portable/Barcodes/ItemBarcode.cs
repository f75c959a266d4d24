/*
 * Carries an item identified by a scan, along with settable tracking, bin and unit-of-measure
 * details. The constructor sets the item number from the trimmed, uppercased scan, defaults most
 * text fields to empty and sets the expiry to the configured minimum date. Units of measure are
 * stored by code in a case-insensitive dictionary. AddItemUnitOfMeasure adds them, and the two
 * lookup methods read them back.
 */
using System;
using System.Collections.Generic;
using SyvaZa.WarehouseInsight.Portable.Utilities;

namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class ItemBarcode : Barcode
    {
        public string ItemNumber { get; set; }
        public string VariantCode { get; set; }
        public string SerialNumber { get; set; }
        public string LotNumber { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Custom1 { get; set; }
        public string Custom2 { get; set; }
        public string Custom3 { get; set; }

        public string BinCode { get; set; }
        public decimal BinQuantity { get; set; }
        public decimal BarcodeQuantity { get; set; }

        public string UnitOfMeasure { get; set; }
        public string BaseUnitOfMeasure { get; set; }
        public string PutAwayUnitOfMeasure { get; set; }
        public string SalesUnitOfMeasure { get; set; }
        public string PurchaseUnitOfMeasure { get; set; }

        public string ItemCategoryCode { get; set; }
        public string ItemTrackingCode { get; set; }
        public Dictionary<string, ItemUnitOfMeasure> ItemUnitsOfMeasure { get; set; }

        /// <summary>
        /// Throws a translated missing-unit error naming the item and the code when that code is
        /// not stored.
        /// </summary>
        public ItemUnitOfMeasure GetItemUnitOfMeasure(string uom)
        {
            if (!ItemUnitsOfMeasure.ContainsKey(uom))
                throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_missing_item_uom"), ItemNumber, uom));

            return ItemUnitsOfMeasure[uom];
        }


        public ItemBarcode(string barcode)
            : base(barcode)
        {
            // Description, Description2, the three Custom fields and ItemCategoryCode are not set
            // here and stay null.
            ItemNumber = string.Empty;
            UnitOfMeasure = string.Empty;
            VariantCode = string.Empty;
            SerialNumber = string.Empty;
            LotNumber = string.Empty;
            ExpirationDate = ConfigManager.Instance.MinDate;
            BinCode = string.Empty;
            BinQuantity = decimal.Zero;
            BaseUnitOfMeasure = string.Empty;
            PutAwayUnitOfMeasure = string.Empty;
            SalesUnitOfMeasure = string.Empty;
            PurchaseUnitOfMeasure = string.Empty;
            ItemTrackingCode = string.Empty;

            barcode = barcode.Trim();

            ItemNumber = barcode.ToUpper();

            ItemUnitsOfMeasure = new Dictionary<string, ItemUnitOfMeasure>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Keys are uppercased, and a repeated code replaces the earlier entry.
        /// </summary>
        public void AddItemUnitOfMeasure(string itemNumber, string code, decimal quantityper)
        {
            ItemUnitsOfMeasure[code.ToUpper()] = new ItemUnitOfMeasure(itemNumber, code, quantityper);
        }

        /// <summary>
        /// Example: after AddItemUnitOfMeasure(item, "box", 12), asking for "Box" returns 12. A
        /// missing code throws the same translated error as GetItemUnitOfMeasure.
        /// </summary>
        public decimal GetItemUnitOfMeasureQtyPer(string code)
        {
            code = code.ToUpper();

            if (!ItemUnitsOfMeasure.ContainsKey(code))
                throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_missing_item_uom"), ItemNumber, code));

            return ItemUnitsOfMeasure[code].QuantityPerBaseUnitOfMeasure;
        }
    }
}
