/*
 * Shows an error dialog built from the title and message settings, logs the message as a warning
 * and always returns true.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfShowErrorBlock : WfBlock, IWfBlock
    {
        public WfShowErrorBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfShowErrorBlock");

            string title = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "title", "");
            string message = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "message", "");
            // Turns each two-character backslash-n sequence in the configured text into a real
            // line break.
            message = message.Replace("\\n", Environment.NewLine);
            // An empty title selects the ShowError overload that takes only the message.
            if (title.Equals(""))
            {
                await Messages.ShowError(null, message);
            }
            else
            {
                await Messages.ShowError(null, title, message);
            }

            App.Logger.Warn(message);

            App.Logger.Trace("Stop WfShowErrorBlock");

            return true;
        }
    }
}
