/*
 * Does nothing when run and always returns true.
 */
using System.Xml.Linq;
using System.Threading.Tasks;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfTextOnlyBarcodeBlock : WfBlock, IWfBlock
    {
        public WfTextOnlyBarcodeBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            return await Task.FromResult(true);
        }
    }
}
