/*
 * Puts the block's eventid field, converted by CommonFunctions.GetInt, into LastValue for a later
 * block to use; no event is run here.
 */
using System.Xml.Linq;
using System.Threading.Tasks;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    class WfVariableKnownEventBlock : WfBlock, IWfBlock
    {
        public WfVariableKnownEventBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            string value = _interpreter.GetFieldValue(_blockElement, "eventid");

            _interpreter.LastValue = CommonFunctions.GetInt(value);

            return await Task.FromResult(true);
        }
    }
}
