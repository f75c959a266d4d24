/*
 * Closes the workflow's page and returns false, so the interpreter stops the current workflow
 * after this block.
 */
using System;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfCloseBlock : WfBlock, IWfBlock
    {
        public WfCloseBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async System.Threading.Tasks.Task<Boolean> Execute()
        {
            App.Logger.Trace("Start WfCloseBlock");

            // Awaited first, so the page has finished closing before the false result is returned.
            await _interpreter.Page.ClosePage();

            App.Logger.Trace("Stop WfCloseBlock");
            return await System.Threading.Tasks.Task.FromResult(false); //Stop processing of the current workflow because we are closing
        }
    }
}
