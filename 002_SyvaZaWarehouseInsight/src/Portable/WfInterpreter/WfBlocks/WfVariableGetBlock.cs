using System;
using System.Xml.Linq;
using System.Threading.Tasks;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Workflow block that reads a context variable into the last value.
    /// </summary>
    public class WfVariableGetBlock : WfBlock, IWfBlock
    {
        public WfVariableGetBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            // the dictionary is case sensative so do a quick check to see if the key is in there and set it to all lower case so it pulls it correctly
            string keyName = _interpreter.GetFieldValue(_blockElement, "VAR");
            if (!_interpreter.Page.GetPageContext().ContainsKey(keyName))
            {
                keyName = keyName.ToLower();
            }

            // A variable missing under both the given and the lowercase name gives an empty
            // string, not null.
            if (_interpreter.Page.GetPageContext().ContainsKey(keyName))
            {
                _interpreter.LastValue = _interpreter.Page.GetPageContext()[keyName];
            }
            else
            {
                // doesn't exist so we'll return an empty string
                _interpreter.LastValue = "";
            }

            return await Task.FromResult(true);
        }
    }
}
