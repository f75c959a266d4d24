/*
 * Decides whether the current item is lot tracked, storing the answer in LastValue and also
 * returning it, so a false result is reported back to the interpreter. The Item Tracking Code is
 * taken from the selected line if that key exists, otherwise from the last scanned item barcode.
 * The header's code is consulted when neither source gave true.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using SyvaZa.WarehouseInsight.Portable.Barcodes;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfIsAnyLotTracked block
    /// </summary>
    public class WfIsAnyLotTrackedBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfIsAnyLotTrackedBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfIsAnyLotTrackedBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfIsAnyLotTrackedBlock");
            bool retVal = false;
            Dictionary<string, object> currentLineRecord = _interpreter.Page.GetSelectedLineContext();
            if (currentLineRecord.ContainsKey("Item Tracking Code"))
            {
                // An empty code on the line yields false without asking ItemTrackingCodeManager.
                retVal = (string)currentLineRecord["Item Tracking Code"] != "" && ItemTrackingCodeManager.Instance.IsAnyLotTracked((string)currentLineRecord["Item Tracking Code"]);
            }
            else
            {
                // The page is cast to WFPageBase only in this branch, so another page type throws
                // InvalidCastException here.
                ItemBarcode currentTestCode = ((WFPageBase)_interpreter.Page).LastItemBarcodeScanned;
                if (currentTestCode != null && currentTestCode.ItemTrackingCode != "")
                {
                    retVal = ItemTrackingCodeManager.Instance.IsAnyLotTracked(currentTestCode.ItemTrackingCode);
                }
            }

            if (!retVal)
            {
                Dictionary<string, object> currentHeaderRecord = _interpreter.Page.GetHeaderContext();
                if (currentHeaderRecord.ContainsKey("Item Tracking Code"))
                {
                    // Unlike the line check, the header code is passed on even when it is empty.
                    retVal = ItemTrackingCodeManager.Instance.IsAnyLotTracked((string)currentHeaderRecord["Item Tracking Code"]);
                }
            }

            _interpreter.LastValue = retVal;
            App.Logger.Trace("Stop WfIsAnyLotTrackedBlock");
            return await Task.FromResult(retVal);
        }
    }
}
