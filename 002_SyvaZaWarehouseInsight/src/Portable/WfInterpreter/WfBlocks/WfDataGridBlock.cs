/*
 * Workflow block whose Execute completes immediately with true, without reading its XML element or
 * touching the page context.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfDataGridBlock : WfBlock, IWfBlock
    {
        public WfDataGridBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async Task<bool> Execute()
        {
            return await Task.FromResult(true);
        }
    }
}
