/*
 * Sets the page's show-remaining mode from the block's Mode field and always returns true.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfShowRemainingBlock : WfBlock, IWfBlock
    {
        public WfShowRemainingBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfShowRemainingBlock");

            string value = _interpreter.GetFieldValue(_blockElement, "Mode");
            // int.Parse throws on an empty or non-numeric field. The cast does not check that the
            // number is a defined ShowRemainingMode member.
            _interpreter.Page.SetShowRemaining((ShowRemainingMode)int.Parse(value));

            App.Logger.Trace("Stop WfShowRemainingBlock");

            return await Task.FromResult(true);
        }
    }
}
