/*
 * Holds per-call settings for the quantity entry dialog: which fields the user may change, whether
 * excess or negative quantities are accepted, preset lot and serial numbers, and caption texts.
 */
namespace SyvaZa.WarehouseInsight.Portable
{
    public class EnterQuantityDialogOverride
    {
        /// <summary>
        /// Changing lot, serial, UOM and expiry is allowed unless switched off, while excess and
        /// negative input start disallowed and every string starts empty, not null.
        /// </summary>
        public bool AllowChangeLot { get; set; } = true;
        public bool AllowChangeSerial { get; set; } = true;
        public bool AllowChangeUOM { get; set; } = true;
        public bool AllowChangeExpiry { get; set; } = true;
        public bool AllowExcess { get; set; } = false;
        public bool AllowNegative { get; set; } = false;

        public string LotNumber { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;

        public string DescriptionCaption { get; set; } = string.Empty;
        public string LotCaption { get; set; } = string.Empty;
        public string SerialCaption { get; set; } = string.Empty;
        public string ExpiryCaption { get; set; } = string.Empty;
        public string QuantityCaption { get; set; } = string.Empty;
        public string NumLabelCaption { get; set; } = string.Empty;
    }
}
