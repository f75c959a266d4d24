/*
 * Holds one item tracking code's settings as flat flags: warranty and expiry date requirement
 * flags, then a serial-number (SN_) group and a lot-number (LN_) group with the same layout. Each
 * group has a specific-tracking flag, two inbound/outbound must-exist flags and one flag per kind
 * of movement, warehouse and transfer included. ItemTrackingCodeManager fills the SN_ and LN_
 * flags from NAV rows and ORs them into summary checks.
 */
namespace SyvaZa.WarehouseInsight.Portable
{
    public class ItemTrackingCode
    {
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The warranty and expiry requirement flags are not set by the manager's loader, so they
        /// keep the constructor's false.
        /// </summary>
        public bool ManWarrantyDateReq { get; set; }
        public bool ManExpiryDateReq { get; set; }

        /// <summary>
        /// Serial flags; each has an LN_ twin below, and the manager reads both sets from columns
        /// named alike with an SN or Lot prefix.
        /// </summary>
        public bool SN_SpecificTracking { get; set; }
        /// <summary>
        /// The two must-exist flags are copied into the context but take no part in any IsAny
        /// summary check in ItemTrackingCodeManager.
        /// </summary>
        public bool SN_Info_Inbound_Must_Exist { get; set; }
        public bool SN_Info_Outbound_Must_Exist { get; set; }

        /// <summary>
        /// Inbound and outbound are split per movement type except warehouse and transfer; in the
        /// manager's checks transfer counts toward both the inbound and outbound summaries,
        /// warehouse toward neither.
        /// </summary>
        public bool SN_Warehouse_Tracking { get; set; }
        public bool SN_Purchase_Inbound_Tracking { get; set; }
        public bool SN_Purchase_Outbound_Tracking { get; set; }
        public bool SN_Sales_Inbound_Tracking { get; set; }
        public bool SN_Sales_Outbound_Tracking { get; set; }
        public bool SN_Pos_Adj_Inbound_Tracking { get; set; }
        public bool SN_Pos_Adj_Outbound_Tracking { get; set; }
        public bool SN_Neg_Adj_Inbound_Tracking { get; set; }
        public bool SN_Neg_Adj_Outbound_Tracking { get; set; }
        public bool SN_Transfer_Tracking { get; set; }
        public bool SN_Mfg_Inbound_Tracking { get; set; }
        public bool SN_Mfg_Outbound_Tracking { get; set; }
        public bool SN_Assembly_Inbound_Tracking { get; set; }
        public bool SN_Assembly_Outbound_Tracking { get; set; }

        public bool LN_SpecificTracking { get; set; }
        public bool LN_Info_Inbound_Must_Exist { get; set; }
        public bool LN_Info_Outbound_Must_Exist { get; set; }

        public bool LN_Warehouse_Tracking { get; set; }
        public bool LN_Purchase_Inbound_Tracking { get; set; }
        public bool LN_Purchase_Outbound_Tracking { get; set; }
        public bool LN_Sales_Inbound_Tracking { get; set; }
        public bool LN_Sales_Outbound_Tracking { get; set; }
        public bool LN_Pos_Adj_Inbound_Tracking { get; set; }
        public bool LN_Pos_Adj_Outbound_Tracking { get; set; }
        public bool LN_Neg_Adj_Inbound_Tracking { get; set; }
        public bool LN_Neg_Adj_Outbound_Tracking { get; set; }
        public bool LN_Transfer_Tracking { get; set; }
        public bool LN_Mfg_Inbound_Tracking { get; set; }
        public bool LN_Mfg_Outbound_Tracking { get; set; }
        public bool LN_Assembly_Inbound_Tracking { get; set; }
        public bool LN_Assembly_Outbound_Tracking { get; set; }

        /// <summary>
        /// Starts every flag false and Description empty, so an instance built from an empty code
        /// has no tracking at all; AddTrackingInfoToContext uses such an instance for items without
        /// a code.
        /// </summary>
        public ItemTrackingCode(string code)
        {
            Code = code;
            Description = "";
            // Default everything to false
            ManWarrantyDateReq = false;
            ManExpiryDateReq = false;

            SN_SpecificTracking = false;
            SN_Info_Inbound_Must_Exist = false;
            SN_Info_Outbound_Must_Exist = false;

            SN_Warehouse_Tracking = false;
            SN_Purchase_Inbound_Tracking = false;
            SN_Purchase_Outbound_Tracking = false;
            SN_Sales_Inbound_Tracking = false;
            SN_Sales_Outbound_Tracking = false;
            SN_Pos_Adj_Inbound_Tracking = false;
            SN_Pos_Adj_Outbound_Tracking = false;
            SN_Neg_Adj_Inbound_Tracking = false;
            SN_Neg_Adj_Outbound_Tracking = false;
            SN_Transfer_Tracking = false;
            SN_Mfg_Inbound_Tracking = false;
            SN_Mfg_Outbound_Tracking = false;
            SN_Assembly_Inbound_Tracking = false;
            SN_Assembly_Outbound_Tracking = false;

            LN_SpecificTracking = false;
            LN_Info_Inbound_Must_Exist = false;
            LN_Info_Outbound_Must_Exist = false;

            LN_Warehouse_Tracking = false;
            LN_Purchase_Inbound_Tracking = false;
            LN_Purchase_Outbound_Tracking = false;
            LN_Sales_Inbound_Tracking = false;
            LN_Sales_Outbound_Tracking = false;
            LN_Pos_Adj_Inbound_Tracking = false;
            LN_Pos_Adj_Outbound_Tracking = false;
            LN_Neg_Adj_Inbound_Tracking = false;
            LN_Neg_Adj_Outbound_Tracking = false;
            LN_Transfer_Tracking = false;
            LN_Mfg_Inbound_Tracking = false;
            LN_Mfg_Outbound_Tracking = false;
            LN_Assembly_Inbound_Tracking = false;
            LN_Assembly_Outbound_Tracking = false;
        }
    }
}
