/*
 * Holds how many base units one unit of measure stands for on an item, fixed at construction.
 */
using System;
namespace SyvaZa.WarehouseInsight.Portable
{
    public class ItemUnitOfMeasure
    {
        public string ItemNo { get; private set; }
        public string UnitOfMeasure { get; private set; }
        public decimal QuantityPerBaseUnitOfMeasure { get; private set; }

        public ItemUnitOfMeasure(string itemNumber, string uom, decimal quantityPer)
        {
            ItemNo = itemNumber;
            UnitOfMeasure = uom;
            QuantityPerBaseUnitOfMeasure = quantityPer;

            // A zero factor is rejected with a translated error naming the item and unit, so no
            // instance with zero exists; negative values pass.
            if (quantityPer == 0)
            {
                throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_item_uom_zero"), itemNumber, uom));
            }
        }
    }
}
