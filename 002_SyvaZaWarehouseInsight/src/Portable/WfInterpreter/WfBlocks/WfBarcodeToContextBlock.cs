/*
 * Copies the page's last scanned barcode into the page context under "barcode."-prefixed keys, so
 * later workflow blocks can read it. An item barcode also adds its tracking data to the context.
 */
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using System;
using System.Xml.Linq;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfBarcodeToContextBlock : WfBlock, IWfBlock
    {
        public WfBarcodeToContextBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async System.Threading.Tasks.Task<Boolean> Execute()
        {
            App.Logger.Trace("Start WfBarcodeToContextBlock");

            // The cast goes through object, so a page that is not a WFPageBase throws
            // InvalidCastException here.
            Barcode bc = ((WFPageBase)(object)_interpreter.Page).LastBarcodeScanned;
            if (bc != null)
            {
                DependencyService.Get<SyvaZa.WarehouseInsight.PlatformSpecific.Helpers.IPlatformSpecificCommonFunctions>().PutPropertiesInContext("barcode.", bc, _interpreter.Page.GetPageContext());

                // Stores the runtime class name, so an ItemBarcode scan gives "ItemBarcode".
                _interpreter.Page.GetPageContext()["barcode.Type"] = bc.GetType().Name;
            }

            // An 'is' test is false for null, so no scan skips this step too.
            if (bc is ItemBarcode)
            {
                ItemTrackingCodeManager.Instance.AddTrackingInfoToContext(((ItemBarcode)bc).ItemTrackingCode, _interpreter.Page.GetPageContext());
            }

            App.Logger.Trace("Stop WfBarcodeToContextBlock");
            return await System.Threading.Tasks.Task.FromResult(true);
        }
    }
}
