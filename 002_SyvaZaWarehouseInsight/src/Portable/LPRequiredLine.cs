/*
 * Holds one required line: item and variant, the quantity needed, and that quantity's unit of
 * measure.
 */
namespace SyvaZa.WarehouseInsight.Portable
{
    public class LPRequiredLine
    {
        public string ItemNumber { get; set; }
        public string VariantCode { get; set; }
        public decimal QtyNeeded { get; set; }
        public string UnitOfMeasure { get; set; }
    }
}
