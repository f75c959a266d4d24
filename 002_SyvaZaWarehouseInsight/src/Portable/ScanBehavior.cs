/*
 * Describes one scan behaviour setup. It names the screen and the item category, product group,
 * tracking code, item and variant it is defined for. It also holds the quantity, unit-of-measure,
 * scan-required, manual-quantity and validation behaviours, a quantity extension code and a rank.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class ScanBehavior
    {
        public string ConfigID { get; set; }
        public string ApplicationScreen { get; set; }
        public string ItemCategoryCode { get; set; }
        public string ProductGroupCode { get; set; }
        public string ItemTrackingCode { get; set; }
        public string ItemNo { get; set; }
        public string VariantCode { get; set; }
        public string Description { get; set; }
        public ScanQuantityBehavior ScanQuantityBehavior { get; set; }
        public DefaultUnitOfMeasureBehavior DefaultUnitOfMeasureBehavior { get; set; }
        public ScanRequiredBehavior ScanRequiredBehavior { get; set; }
        public ManualQuantityBehavior ManualQuantityBehavior { get; set; }
        public QuantityValidationBehavior QuantityValidationBehavior { get; set; }
        public string QuantityExtensionCode { get; set; }
        public int Rank { get; set; }
    }
}
