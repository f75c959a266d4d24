/*
 * Holds line-finding settings for one application screen: header options plus a list of template
 * lines, each choosing which fields take part in a match.
 */
using System.Collections.Generic;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class FindLineBehaviorHeader {
        public string ApplicationScreen { get; set; }
        public bool IgnoreBins { get; set; }
        public ScanOrder ScanOrder { get; set; }
        public BlankBinBehavior BlankBehavior { get; set; }
        public bool ConsiderQuantity { get; set; } = false;
        public List<FindLineBehaviorLine> TemplateLines { get; set; }

        /// <summary>
        /// Writes only IgnoreBins, ScanOrder (as its int value) and ConsiderQuantity under
        /// behavior.* keys, overwriting any earlier values; ApplicationScreen, BlankBehavior and
        /// TemplateLines are not copied into the context.
        /// </summary>
        public void CopyToContext(Dictionary<string,object> target)
        {
            target["behavior.IgnoreBins"] = IgnoreBins;
            target["behavior.ScanOrder"] = (int)ScanOrder;
            target["behavior.ConsiderQuantity"] = ConsiderQuantity;
        }
    }

    public class FindLineBehaviorLine
    {
        public bool MatchItemNumber { get; set; }
        public bool MatchVariantCode { get; set; }
        public bool MatchLotNumber { get; set; }
        public bool MatchSerialNumber { get; set; }
        public bool MatchUnitOfMeasure { get; set; } = false;
        public bool MatchBinCode { get; set; }
        public bool MatchShelfNumber { get; set; } = false;
        public bool MatchExpiryDate { get; set; } = false;
    }
}
