/*
 * Base class for the workflow blocks, holding the block's XML element and the interpreter that
 * runs it.
 */
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfBlock
    {
        protected XElement _blockElement;
        protected WfInterpreter _interpreter;

        public WfBlock(XElement blockElement, WfInterpreter interpreter)
        {
            _blockElement = blockElement;
            _interpreter = interpreter;
        }
    }
}
