using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Workflow block that passes text to the page as a scanned barcode.
    /// </summary>
    public class WfScanBarcodeBlock : WfBlock, IWfBlock
    {
        public WfScanBarcodeBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfScanBarcodeBlock");

            string value = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "text", null);
            _interpreter.Page.ScanBarcode(value);

            App.Logger.Trace("Stop WfScanBarcodeBlock");

            // don't go any further because scan barcode will kick off the workflow of the page where the barcode should be going before we can finish here, which then
            // sets the user back to the screen where they never finish scanning the barcode they got
            return false;
        }
    }
}
