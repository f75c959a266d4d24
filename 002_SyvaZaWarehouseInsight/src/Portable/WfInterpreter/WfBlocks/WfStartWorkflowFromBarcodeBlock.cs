/*
 * Opens the workflow screen named by the workflowtostart setting through the application's main
 * navigation. It hands that screen the current page context and page, and returns true once the
 * opening call finishes.
 */
using System;
using System.Xml.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfStartWorkflowFromBarcodeBlock : WfBlock, IWfBlock
    {
        public WfStartWorkflowFromBarcodeBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfStartWorkflowFromBarcodeBlock");

            // parse the barcode using the control's barcode parsing structure
            string sBarcode = string.Empty;
            if (_interpreter.Page.GetPageContext().ContainsKey("barcode.OriginalBarcode"))
            {
                sBarcode = Convert.ToString(_interpreter.Page.GetPageContext()["barcode.OriginalBarcode"]);
                new TextOnlyBarcode(sBarcode);
            }

            // When the setting is absent this is null, and that null is passed on as the screen
            // name.
            string sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "workflowtostart", null);


            // push a new workflow screen (initializes its own BoundDataManager and gets it all set up)
            await WFPageMasterDetail.ShowApplicationScreen(Application.Current.MainPage.Navigation, sValue, _interpreter.Page.GetPageContext(), _interpreter.Page);

            App.Logger.Trace("Stop WfStartWorkflowFromBarcodeBlock");

            return await Task.FromResult(true);
        }
    }
}
