/*
 * Keeps a process-wide cache of item tracking codes loaded from NAV and answers questions about
 * them. GetTrackingCodesFromNAV must run first: it empties the cache, fetches and parses the
 * codes, and stores one ItemTrackingCode per row. Lookups then go through GetTrackingCode, which
 * throws for unknown codes. The IsAny* checks OR groups of lot or serial flags, and
 * AddTrackingInfoToContext copies the raw flags and these summaries into a context dictionary
 * under the NAV column names, after ClearItemTrackingFromContext has removed earlier entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class ItemTrackingCodeManager
    {
        /// <summary>
        /// Single shared instance, created lazily by Instance; every caller sees the same cache.
        /// </summary>
        private static ItemTrackingCodeManager _instance;
        /// <summary>
        /// Keyed by tracking code with InvariantCultureIgnoreCase, so "abc" and "ABC" hit the same
        /// entry.
        /// </summary>
        private Dictionary<string, ItemTrackingCode> _dictItemTrackingCodes;

        /// <summary>
        /// Private so a manager can only be obtained through Instance.
        /// </summary>
        private ItemTrackingCodeManager()
        {
            _dictItemTrackingCodes = new Dictionary<string, ItemTrackingCode>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Creates the manager on first access and returns that same object afterwards; its cache
        /// stays empty until GetTrackingCodesFromNAV runs.
        /// </summary>
        public static ItemTrackingCodeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ItemTrackingCodeManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Uppercases the code before lookup, so the error text names it in capitals; a null code
        /// throws from ToUpper. An unknown code, including any asked for before the cache is
        /// loaded, throws an Exception whose message is the ERR_TRACKING_CODE_INVALID translation
        /// formatted with the code.
        /// </summary>
        public ItemTrackingCode GetTrackingCode(string code)
        {
            code = code.ToUpper();
            if (!_dictItemTrackingCodes.ContainsKey(code))
            {
                throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("ERR_TRACKING_CODE_INVALID"), code));
            }
            return _dictItemTrackingCodes[code];
        }

        /// <summary>
        /// Reloads the whole cache from NAV; callers must await it before any lookup, since lookups
        /// made while it runs, or after it has thrown, find an empty cache.
        /// </summary>
        public async Task GetTrackingCodesFromNAV()
        {
            // The stop trace line is only logged when every row was read without an exception.
            App.Logger.Trace("Start ItemTracking::GetTrackingCodesFromNAV");
            // Clearing comes before the request, so if the request, the error check or the parsing
            // throws, the cache is left empty rather than holding the previous codes.
            _dictItemTrackingCodes.Clear();
            DataTable dtTrackingCodes = null;
            Dictionary<string, ColumnProperty> columns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);

            string itemTrackingCodesInfo = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getItemTrackingCodes);

            // The response is checked with CommonFunctions.CheckError before the itemtrackingcodes
            // table is parsed from it.
            CommonFunctions.CheckError(itemTrackingCodesInfo, true);
            dtTrackingCodes = DataUtils.ParseDataSet(itemTrackingCodesInfo, "itemtrackingcodes", ref columns);

            // Builds one ItemTrackingCode per row; a code that appears twice, in any letter case,
            // keeps the values of its last row because the indexer overwrites.
            for (int i = 0; i < dtTrackingCodes.Rows.Count; i++)
            {
                DataRow row = dtTrackingCodes.Rows[i];
                // The code column is cast straight to string, so it must hold text in every row.
                ItemTrackingCode tc = new ItemTrackingCode((string)row["Item Tracking Code"]);
                // Each lot flag comes from the column whose name is also its context key in
                // AddTrackingInfoToContext; a column missing from the parsed table makes the row
                // indexer throw and aborts the load.
                tc.LN_SpecificTracking = CommonFunctions.GetBool(row["Lot Specific Tracking"]);
                tc.LN_Info_Inbound_Must_Exist = CommonFunctions.GetBool(row["Lot Info_ Inbound Must Exist"]);
                tc.LN_Info_Outbound_Must_Exist = CommonFunctions.GetBool(row["Lot Info_ Outbound Must Exist"]);
                tc.LN_Purchase_Inbound_Tracking = CommonFunctions.GetBool(row["Lot Purchase Inbound Tracking"]);
                tc.LN_Purchase_Outbound_Tracking = CommonFunctions.GetBool(row["Lot Purchase Outbound Tracking"]);
                tc.LN_Sales_Inbound_Tracking = CommonFunctions.GetBool(row["Lot Sales Inbound Tracking"]);
                tc.LN_Sales_Outbound_Tracking = CommonFunctions.GetBool(row["Lot Sales Outbound Tracking"]);
                tc.LN_Pos_Adj_Inbound_Tracking = CommonFunctions.GetBool(row["Lot Pos_ Adjmt_ Inb_ Tracking"]);
                tc.LN_Pos_Adj_Outbound_Tracking = CommonFunctions.GetBool(row["Lot Pos_ Adjmt_ Outb_ Tracking"]);
                tc.LN_Neg_Adj_Inbound_Tracking = CommonFunctions.GetBool(row["Lot Neg_ Adjmt_ Inb_ Tracking"]);
                tc.LN_Neg_Adj_Outbound_Tracking = CommonFunctions.GetBool(row["Lot Neg_ Adjmt_ Outb_ Tracking"]);
                tc.LN_Mfg_Inbound_Tracking = CommonFunctions.GetBool(row["Lot Manuf_ Inbound Tracking"]);
                tc.LN_Mfg_Outbound_Tracking = CommonFunctions.GetBool(row["Lot Manuf_ Outbound Tracking"]);
                tc.LN_Warehouse_Tracking = CommonFunctions.GetBool(row["Lot Warehouse Tracking"]);
                tc.LN_Transfer_Tracking = CommonFunctions.GetBool(row["Lot Transfer Tracking"]);
                tc.LN_Assembly_Inbound_Tracking = CommonFunctions.GetBool(row["Lot Assembly Inbound Tracking"]);
                tc.LN_Assembly_Outbound_Tracking = CommonFunctions.GetBool(row["Lot Assembly Outbound Tracking"]);

                // Serial flags mirror the lot block with the SN prefix; Description and the
                // warranty and expiry requirement flags are not read and stay at their defaults.
                tc.SN_SpecificTracking = CommonFunctions.GetBool(row["SN Specific Tracking"]);
                tc.SN_Info_Inbound_Must_Exist = CommonFunctions.GetBool(row["SN Info_ Inbound Must Exist"]);
                tc.SN_Info_Outbound_Must_Exist = CommonFunctions.GetBool(row["SN Info_ Outbound Must Exist"]);
                tc.SN_Purchase_Inbound_Tracking = CommonFunctions.GetBool(row["SN Purchase Inbound Tracking"]);
                tc.SN_Purchase_Outbound_Tracking = CommonFunctions.GetBool(row["SN Purchase Outbound Tracking"]);
                tc.SN_Sales_Inbound_Tracking = CommonFunctions.GetBool(row["SN Sales Inbound Tracking"]);
                tc.SN_Sales_Outbound_Tracking = CommonFunctions.GetBool(row["SN Sales Outbound Tracking"]);
                tc.SN_Pos_Adj_Inbound_Tracking = CommonFunctions.GetBool(row["SN Pos_ Adjmt_ Inb_ Tracking"]);
                tc.SN_Pos_Adj_Outbound_Tracking = CommonFunctions.GetBool(row["SN Pos_ Adjmt_ Outb_ Tracking"]);
                tc.SN_Neg_Adj_Inbound_Tracking = CommonFunctions.GetBool(row["SN Neg_ Adjmt_ Inb_ Tracking"]);
                tc.SN_Neg_Adj_Outbound_Tracking = CommonFunctions.GetBool(row["SN Neg_ Adjmt_ Outb_ Tracking"]);
                tc.SN_Mfg_Inbound_Tracking = CommonFunctions.GetBool(row["SN Manuf_ Inbound Tracking"]);
                tc.SN_Mfg_Outbound_Tracking = CommonFunctions.GetBool(row["SN Manuf_ Outbound Tracking"]);
                tc.SN_Warehouse_Tracking = CommonFunctions.GetBool(row["SN Warehouse Tracking"]);
                tc.SN_Transfer_Tracking = CommonFunctions.GetBool(row["SN Transfer Tracking"]);
                tc.SN_Assembly_Inbound_Tracking = CommonFunctions.GetBool(row["SN Assembly Inbound Tracking"]);
                tc.SN_Assembly_Outbound_Tracking = CommonFunctions.GetBool(row["SN Assembly Outbound Tracking"]);
                // Stored under the code as it came from NAV; the case-insensitive comparer lets
                // the uppercased lookups still match.
                _dictItemTrackingCodes[tc.Code] = tc;
            }
            App.Logger.Trace("Stop ItemTracking::GetTrackingCodesFromNAV");
        }

        /// <summary>
        /// Looks the code up first, so an unknown code throws instead of returning false.
        /// </summary>
        public bool IsAnyLotTracked(string code)
        {
            var tc = GetTrackingCode(code);
            return IsAnyLotTracked(tc);
        }

        /// <summary>
        /// True if the lot specific flag, the warehouse flag or any lot movement flag is set; the
        /// must-exist flags are not considered. For example, a code with only LN_Warehouse_Tracking
        /// set returns true here but false from both IsAnyLotInTracked and IsAnyLotOutTracked.
        /// </summary>
        public bool IsAnyLotTracked(ItemTrackingCode tc)
        {
            return tc.LN_SpecificTracking
                || tc.LN_Warehouse_Tracking
                || tc.LN_Assembly_Inbound_Tracking
                || tc.LN_Assembly_Outbound_Tracking
                || tc.LN_Mfg_Inbound_Tracking
                || tc.LN_Mfg_Outbound_Tracking
                || tc.LN_Neg_Adj_Inbound_Tracking
                || tc.LN_Neg_Adj_Outbound_Tracking
                || tc.LN_Pos_Adj_Inbound_Tracking
                || tc.LN_Pos_Adj_Outbound_Tracking
                || tc.LN_Purchase_Inbound_Tracking
                || tc.LN_Purchase_Outbound_Tracking
                || tc.LN_Sales_Inbound_Tracking
                || tc.LN_Sales_Outbound_Tracking
                || tc.LN_Transfer_Tracking
                || tc.LN_Assembly_Inbound_Tracking
                || tc.LN_Assembly_Outbound_Tracking;
        }
        /// <summary>
        /// Counts the specific flag, the transfer flag and every inbound movement flag, but not
        /// warehouse tracking; a code with only LN_Transfer_Tracking set is both in- and
        /// out-tracked.
        /// </summary>
        public bool IsAnyLotInTracked(ItemTrackingCode tc)
        {
            return tc.LN_SpecificTracking
                || tc.LN_Assembly_Inbound_Tracking
                || tc.LN_Mfg_Inbound_Tracking
                || tc.LN_Neg_Adj_Inbound_Tracking
                || tc.LN_Pos_Adj_Inbound_Tracking
                || tc.LN_Purchase_Inbound_Tracking
                || tc.LN_Sales_Inbound_Tracking
                || tc.LN_Transfer_Tracking
                || tc.LN_Assembly_Inbound_Tracking;
        }

        /// <summary>
        /// Outbound counterpart of IsAnyLotInTracked: specific, transfer and every outbound
        /// movement flag, with warehouse tracking again not counted.
        /// </summary>
        public bool IsAnyLotOutTracked(ItemTrackingCode tc)
        {
            return tc.LN_SpecificTracking
                || tc.LN_Assembly_Outbound_Tracking
                || tc.LN_Mfg_Outbound_Tracking
                || tc.LN_Neg_Adj_Outbound_Tracking
                || tc.LN_Pos_Adj_Outbound_Tracking
                || tc.LN_Purchase_Outbound_Tracking
                || tc.LN_Sales_Outbound_Tracking
                || tc.LN_Transfer_Tracking
                || tc.LN_Assembly_Outbound_Tracking;
        }

        /// <summary>
        /// Throws for an unknown code, like the lot overload, rather than answering false.
        /// </summary>
        public bool IsAnySerialTracked(string code)
        {
            var tc = GetTrackingCode(code);
            return IsAnySerialTracked(tc);
        }

        /// <summary>
        /// Serial twin of IsAnyLotTracked over the SN_ flags, with the must-exist flags likewise
        /// left out.
        /// </summary>
        public bool IsAnySerialTracked(ItemTrackingCode tc)
        {
            return tc.SN_SpecificTracking 
                || tc.SN_Warehouse_Tracking
                || tc.SN_Assembly_Inbound_Tracking
                || tc.SN_Assembly_Outbound_Tracking
                || tc.SN_Mfg_Inbound_Tracking
                || tc.SN_Mfg_Outbound_Tracking
                || tc.SN_Neg_Adj_Inbound_Tracking
                || tc.SN_Neg_Adj_Outbound_Tracking
                || tc.SN_Pos_Adj_Inbound_Tracking
                || tc.SN_Pos_Adj_Outbound_Tracking
                || tc.SN_Purchase_Inbound_Tracking
                || tc.SN_Purchase_Outbound_Tracking
                || tc.SN_Sales_Inbound_Tracking
                || tc.SN_Sales_Outbound_Tracking
                || tc.SN_Transfer_Tracking
                || tc.SN_Assembly_Inbound_Tracking
                || tc.SN_Assembly_Outbound_Tracking;
        }

        /// <summary>
        /// Specific, transfer and inbound serial flags; a code with only SN_Warehouse_Tracking set
        /// gives false here though IsAnySerialTracked gives true.
        /// </summary>
        public bool IsAnySerialInTracked(ItemTrackingCode tc)
        {
            return tc.SN_SpecificTracking
                || tc.SN_Assembly_Inbound_Tracking
                || tc.SN_Mfg_Inbound_Tracking
                || tc.SN_Neg_Adj_Inbound_Tracking
                || tc.SN_Pos_Adj_Inbound_Tracking
                || tc.SN_Purchase_Inbound_Tracking
                || tc.SN_Sales_Inbound_Tracking
                || tc.SN_Transfer_Tracking
                || tc.SN_Assembly_Inbound_Tracking;
        }

        /// <summary>
        /// Specific, transfer and outbound serial flags, mirroring IsAnyLotOutTracked.
        /// </summary>
        public bool IsAnySerialOutTracked(ItemTrackingCode tc)
        {
            return tc.SN_SpecificTracking
                || tc.SN_Assembly_Outbound_Tracking
                || tc.SN_Mfg_Outbound_Tracking
                || tc.SN_Neg_Adj_Outbound_Tracking
                || tc.SN_Pos_Adj_Outbound_Tracking
                || tc.SN_Purchase_Outbound_Tracking
                || tc.SN_Sales_Outbound_Tracking 
                || tc.SN_Transfer_Tracking
                || tc.SN_Assembly_Outbound_Tracking;
        }

        /// <summary>
        /// Replaces the tracking entries in a context: keys from a previous item are removed first,
        /// so nothing from another code survives. An empty code skips the lookup and uses an
        /// all-false ItemTrackingCode, so every flag and summary is written as false; a null code
        /// fails the == "" test and then throws in GetTrackingCode, and an unknown code throws
        /// after the old keys are already gone.
        /// </summary>
        public void AddTrackingInfoToContext(string code, Dictionary<string,object> context)
        {
            ClearItemTrackingFromContext(context);
            ItemTrackingCode tc;
            // Compared by value with ""; a whitespace-only code still goes to the lookup and
            // throws unless it is cached.
            if (code == "")
            {
                tc = new ItemTrackingCode("");
            }
            else
            {
                tc = GetTrackingCode(code);
            }
            // Stored uppercased whatever case the caller passed, so readers of the context see one
            // spelling.
            context["Item Tracking Code"] = code.ToUpper();
            // Lot fields
            context["Lot Specific Tracking"] = tc.LN_SpecificTracking;
            context["Lot Info_ Inbound Must Exist"] = tc.LN_Info_Inbound_Must_Exist;
            context["Lot Info_ Outbound Must Exist"] = tc.LN_Info_Outbound_Must_Exist;
            context["Lot Purchase Inbound Tracking"] = tc.LN_Purchase_Inbound_Tracking;
            context["Lot Purchase Outbound Tracking"] = tc.LN_Purchase_Outbound_Tracking;
            context["Lot Sales Inbound Tracking"] = tc.LN_Sales_Inbound_Tracking;
            context["Lot Sales Outbound Tracking"] = tc.LN_Sales_Outbound_Tracking;
            context["Lot Pos_ Adjmt_ Inb_ Tracking"] = tc.LN_Pos_Adj_Inbound_Tracking;
            context["Lot Pos_ Adjmt_ Outb_ Tracking"] = tc.LN_Pos_Adj_Outbound_Tracking;
            context["Lot Neg_ Adjmt_ Inb_ Tracking"] = tc.LN_Neg_Adj_Inbound_Tracking;
            context["Lot Neg_ Adjmt_ Outb_ Tracking"] = tc.LN_Neg_Adj_Outbound_Tracking;
            context["Lot Manuf_ Inbound Tracking"] = tc.LN_Mfg_Inbound_Tracking;
            context["Lot Manuf_ Outbound Tracking"] = tc.LN_Mfg_Outbound_Tracking;
            context["Lot Warehouse Tracking"] = tc.LN_Warehouse_Tracking;
            context["Lot Assembly Inbound Tracking"] = tc.LN_Assembly_Inbound_Tracking;
            context["Lot Assembly Outbound Tracking"] = tc.LN_Assembly_Outbound_Tracking;
            context["Lot Transfer Tracking"] = tc.LN_Transfer_Tracking;

            // Summaries are computed from the same instance, so they always agree with the flags
            // written above.
            context["IsAnyLotTracked"] = IsAnyLotTracked(tc);
            context["IsAnyLotInTracked"] = IsAnyLotInTracked(tc);
            context["IsAnyLotOutTracked"] = IsAnyLotOutTracked(tc);

            // Serial fields
            context["SN Specific Tracking"] = tc.SN_SpecificTracking;
            context["SN Info_ Inbound Must Exist"] = tc.SN_Info_Inbound_Must_Exist;
            context["SN Info_ Outbound Must Exist"] = tc.SN_Info_Outbound_Must_Exist;
            context["SN Purchase Inbound Tracking"] = tc.SN_Purchase_Inbound_Tracking;
            context["SN Purchase Outbound Tracking"] = tc.SN_Purchase_Outbound_Tracking;
            context["SN Sales Inbound Tracking"] = tc.SN_Sales_Inbound_Tracking;
            context["SN Sales Outbound Tracking"] = tc.SN_Sales_Outbound_Tracking;
            context["SN Pos_ Adjmt_ Inb_ Tracking"] = tc.SN_Pos_Adj_Inbound_Tracking;
            context["SN Pos_ Adjmt_ Outb_ Tracking"] = tc.SN_Pos_Adj_Outbound_Tracking;
            context["SN Neg_ Adjmt_ Inb_ Tracking"] = tc.SN_Neg_Adj_Inbound_Tracking;
            context["SN Neg_ Adjmt_ Outb_ Tracking"] = tc.SN_Neg_Adj_Outbound_Tracking;
            context["SN Manuf_ Inbound Tracking"] = tc.SN_Mfg_Inbound_Tracking;
            context["SN Manuf_ Outbound Tracking"] = tc.SN_Mfg_Outbound_Tracking;
            context["SN Warehouse Tracking"] = tc.SN_Warehouse_Tracking;
            context["SN Assembly Inbound Tracking"] = tc.SN_Assembly_Inbound_Tracking;
            context["SN Assembly Outbound Tracking"] = tc.SN_Assembly_Outbound_Tracking;
            context["SN Transfer Tracking"] = tc.SN_Transfer_Tracking;
            context["IsAnySerialTracked"] = IsAnySerialTracked(tc);
            context["IsAnySerialInTracked"] = IsAnySerialInTracked(tc);
            context["IsAnySerialOutTracked"] = IsAnySerialOutTracked(tc);
        }
        /// <summary>
        /// Removes every key that AddTrackingInfoToContext writes: the code, 17 lot flags, 17
        /// serial flags and the six IsAny summaries. A key added there needs a matching line here,
        /// or it survives a call to this method. Keys not present are skipped, so an empty context
        /// is left as it is.
        /// </summary>
        public void ClearItemTrackingFromContext(Dictionary<string, object> context)
        {
            if (context.ContainsKey("Item Tracking Code")) { context.Remove("Item Tracking Code"); }
            if (context.ContainsKey("Lot Specific Tracking")) { context.Remove("Lot Specific Tracking"); }
            if (context.ContainsKey("Lot Info_ Inbound Must Exist")) { context.Remove("Lot Info_ Inbound Must Exist"); }
            if (context.ContainsKey("Lot Info_ Outbound Must Exist")) { context.Remove("Lot Info_ Outbound Must Exist"); }
            if (context.ContainsKey("Lot Purchase Inbound Tracking")) { context.Remove("Lot Purchase Inbound Tracking"); }
            if (context.ContainsKey("Lot Purchase Outbound Tracking")) { context.Remove("Lot Purchase Outbound Tracking"); }
            if (context.ContainsKey("Lot Sales Inbound Tracking")) { context.Remove("Lot Sales Inbound Tracking"); }
            if (context.ContainsKey("Lot Sales Outbound Tracking")) { context.Remove("Lot Sales Outbound Tracking"); }
            if (context.ContainsKey("Lot Pos_ Adjmt_ Inb_ Tracking")) { context.Remove("Lot Pos_ Adjmt_ Inb_ Tracking"); }
            if (context.ContainsKey("Lot Pos_ Adjmt_ Outb_ Tracking")) { context.Remove("Lot Pos_ Adjmt_ Outb_ Tracking"); }
            if (context.ContainsKey("Lot Neg_ Adjmt_ Inb_ Tracking")) { context.Remove("Lot Neg_ Adjmt_ Inb_ Tracking"); }
            if (context.ContainsKey("Lot Neg_ Adjmt_ Outb_ Tracking")) { context.Remove("Lot Neg_ Adjmt_ Outb_ Tracking"); }
            if (context.ContainsKey("Lot Manuf_ Inbound Tracking")) { context.Remove("Lot Manuf_ Inbound Tracking"); }
            if (context.ContainsKey("Lot Manuf_ Outbound Tracking")) { context.Remove("Lot Manuf_ Outbound Tracking"); }
            if (context.ContainsKey("Lot Warehouse Tracking")) { context.Remove("Lot Warehouse Tracking"); }
            if (context.ContainsKey("Lot Assembly Inbound Tracking")) { context.Remove("Lot Assembly Inbound Tracking"); }
            if (context.ContainsKey("Lot Assembly Outbound Tracking")) { context.Remove("Lot Assembly Outbound Tracking"); }
            if (context.ContainsKey("Lot Transfer Tracking")) { context.Remove("Lot Transfer Tracking"); }
            if (context.ContainsKey("IsAnyLotTracked")) { context.Remove("IsAnyLotTracked"); }
            if (context.ContainsKey("IsAnyLotInTracked")) { context.Remove("IsAnyLotInTracked"); }
            if (context.ContainsKey("IsAnyLotOutTracked")) { context.Remove("IsAnyLotOutTracked"); }
            if (context.ContainsKey("SN Specific Tracking")) { context.Remove("SN Specific Tracking"); }
            if (context.ContainsKey("SN Info_ Inbound Must Exist")) { context.Remove("SN Info_ Inbound Must Exist"); }
            if (context.ContainsKey("SN Info_ Outbound Must Exist")) { context.Remove("SN Info_ Outbound Must Exist"); }
            if (context.ContainsKey("SN Purchase Inbound Tracking")) { context.Remove("SN Purchase Inbound Tracking"); }
            if (context.ContainsKey("SN Purchase Outbound Tracking")) { context.Remove("SN Purchase Outbound Tracking"); }
            if (context.ContainsKey("SN Sales Inbound Tracking")) { context.Remove("SN Sales Inbound Tracking"); }
            if (context.ContainsKey("SN Sales Outbound Tracking")) { context.Remove("SN Sales Outbound Tracking"); }
            if (context.ContainsKey("SN Pos_ Adjmt_ Inb_ Tracking")) { context.Remove("SN Pos_ Adjmt_ Inb_ Tracking"); }
            if (context.ContainsKey("SN Pos_ Adjmt_ Outb_ Tracking")) { context.Remove("SN Pos_ Adjmt_ Outb_ Tracking"); }
            if (context.ContainsKey("SN Neg_ Adjmt_ Inb_ Tracking")) { context.Remove("SN Neg_ Adjmt_ Inb_ Tracking"); }
            if (context.ContainsKey("SN Neg_ Adjmt_ Outb_ Tracking")) { context.Remove("SN Neg_ Adjmt_ Outb_ Tracking"); }
            if (context.ContainsKey("SN Manuf_ Inbound Tracking")) { context.Remove("SN Manuf_ Inbound Tracking"); }
            if (context.ContainsKey("SN Manuf_ Outbound Tracking")) { context.Remove("SN Manuf_ Outbound Tracking"); }
            if (context.ContainsKey("SN Warehouse Tracking")) { context.Remove("SN Warehouse Tracking"); }
            if (context.ContainsKey("SN Assembly Inbound Tracking")) { context.Remove("SN Assembly Inbound Tracking"); }
            if (context.ContainsKey("SN Assembly Outbound Tracking")) { context.Remove("SN Assembly Outbound Tracking"); }
            if (context.ContainsKey("SN Transfer Tracking")) { context.Remove("SN Transfer Tracking"); }
            if (context.ContainsKey("IsAnySerialTracked")) { context.Remove("IsAnySerialTracked"); }
            if (context.ContainsKey("IsAnySerialInTracked")) { context.Remove("IsAnySerialInTracked"); }
            if (context.ContainsKey("IsAnySerialOutTracked")) { context.Remove("IsAnySerialOutTracked"); }
        }
    }
}
