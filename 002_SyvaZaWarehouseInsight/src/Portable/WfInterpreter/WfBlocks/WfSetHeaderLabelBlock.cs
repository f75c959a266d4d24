/*
 * Adds a header label to the page from the block's label and text settings, both defaulting to an
 * empty string, and always returns true so the workflow continues.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfSetHeaderLabelBlock : WfBlock, IWfBlock
    {
        public WfSetHeaderLabelBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfSetHeaderLabelBlock");

            string label = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "label", "");
            string sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "text", "");
            _interpreter.Page.AddHeaderLabel(label, sValue, true);

            App.Logger.Trace("Stop WfSetHeaderLabelBlock");

            return true;
        }
    }
}
