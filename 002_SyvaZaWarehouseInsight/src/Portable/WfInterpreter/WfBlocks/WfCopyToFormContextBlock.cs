/*
 * Workflow block whose Execute completes immediately with true, without reading its XML element or
 * changing the page context or the interpreter.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfCopyToFormContextBlock : WfBlock, IWfBlock
    {
        public WfCopyToFormContextBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async Task<bool> Execute()
        {
            return await Task.FromResult(true);
        }
    }
}
