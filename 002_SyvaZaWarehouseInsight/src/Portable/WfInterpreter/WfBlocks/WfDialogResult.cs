/*
 * Sets the interpreter's last value from the block's "dialogresult" field, parsed as an integer
 * with 0 as the fallback, and always reports success.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfDialogResult : WfBlock, IWfBlock
    {
        public WfDialogResult(XElement blockElement, WfInterpreter interpreter)
            : base(blockElement, interpreter)
        {
        }
        public async Task<bool> Execute()
        {
            string lastValue = this._interpreter.GetFieldValue(this._blockElement, "dialogresult");
            this._interpreter.LastValue = CommonFunctions.GetInt(lastValue, 0);
            // The result is already known, so Task.FromResult completes at once without real
            // asynchronous work.
            return await Task.FromResult(true);
        }
    }
}
