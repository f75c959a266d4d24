/*
 * Asks the page's controller to start a license plate and always returns true, without reading
 * settings or writing trace logs.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    class WfStartLicensePlateBlock : WfBlock, IWfBlock
    {
        public WfStartLicensePlateBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            await _interpreter.Page.GetController().StartLicensePlateAsync();
            return true;
        }
    }
}
