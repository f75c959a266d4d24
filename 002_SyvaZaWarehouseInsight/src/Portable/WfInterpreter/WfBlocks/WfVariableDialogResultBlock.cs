/*
 * Puts the block's dialogresult field, converted by CommonFunctions.GetInt, into LastValue. The
 * field is read raw rather than through ExtractValueAsync.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfVariableDialogResultBlock : WfBlock, IWfBlock
    {
        public WfVariableDialogResultBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfVariableDialogResultBlock");

            string sValue = _interpreter.GetFieldValue(_blockElement, "dialogresult");
            _interpreter.LastValue = CommonFunctions.GetInt(sValue);

            App.Logger.Trace("Stop WfVariableDialogResultBlock");

            return await Task.FromResult(true);
        }
    }
}
