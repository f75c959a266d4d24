/*
 * Runs the custom event named by the eventtostart setting against the page context and returns
 * that event's result as the block's own. An empty or missing name runs nothing and returns false.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfStartEventBlock : WfBlock, IWfBlock
    {
        public WfStartEventBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfStartEventBlock");

            bool keepGoing = false;
            string eventtostart = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "eventtostart", null);
            if (!string.IsNullOrEmpty(eventtostart))
            {
                App.Logger.Debug("Start Custom Event: [{0}]", eventtostart);
                // The block waits for the event to finish, so the stop message is logged only
                // after the event returns.
                keepGoing = await _interpreter.StartCustomEventAsync(eventtostart, _interpreter.Page.GetPageContext());
                App.Logger.Debug("Stop Custom Event: [{0}]", eventtostart);
            }

            App.Logger.Trace("Stop WfStartEventBlock");

            return keepGoing;
        }
    }
}
