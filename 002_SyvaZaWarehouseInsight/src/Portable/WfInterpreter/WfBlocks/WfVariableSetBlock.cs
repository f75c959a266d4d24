using System;
using System.Xml.Linq;
using System.Threading.Tasks;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Workflow block that evaluates the VALUE field and stores the resulting last value in a
    /// context variable.
    /// </summary>
    public class WfVariableSetBlock : WfBlock, IWfBlock
    {
        public WfVariableSetBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            // the dictionary is case sensative so do a quick check to see if the key is in there and set it to all lower case so it pulls it correctly
            string keyName = _interpreter.GetFieldValue(_blockElement, "VAR");
            // A new variable is always stored under its lowercase name, so the get block finds it.
            if (!_interpreter.Page.GetPageContext().ContainsKey(keyName))
            {
                keyName = keyName.ToLower();
            }

            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "VALUE", null);
            _interpreter.Page.GetPageContext()[keyName] = _interpreter.LastValue;

            return true;
        }
    }
}
