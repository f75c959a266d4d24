/*
 * Stores the block's field value as text in the interpreter's LastValue, where a later block such
 * as WfVariableSetBlock reads it.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfTextBlock : WfBlock, IWfBlock
    {
        public WfTextBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            _interpreter.LastValue = Convert.ToString(_interpreter.GetFieldValue(_blockElement));

            return await Task.FromResult(true);
        }
    }
}
