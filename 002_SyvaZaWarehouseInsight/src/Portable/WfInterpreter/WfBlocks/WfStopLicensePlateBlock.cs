/*
 * Asks the page's controller to stop the current license plate, waits for it, and always returns
 * true.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfStopLicensePlateBlock : WfBlock, IWfBlock
    {
        public WfStopLicensePlateBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfStopLicensePlateBlock");

            await _interpreter.Page.GetController().StopLicensePlateAsync();

            App.Logger.Trace("Stop WfStopLicensePlateBlock");

            return true;
        }
    }
}
