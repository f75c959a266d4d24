/*
 * Makes the page's search control visible and returns true; no settings are read from the block.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfShowSearchControlBlock : WfBlock, IWfBlock
    {
        public WfShowSearchControlBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfShowSearchControlBlock");

            _interpreter.Page.ShowSearchControl(true);

            App.Logger.Trace("Stop WfShowSearchControlBlock");

            return await Task.FromResult(true);
        }
    }
}
