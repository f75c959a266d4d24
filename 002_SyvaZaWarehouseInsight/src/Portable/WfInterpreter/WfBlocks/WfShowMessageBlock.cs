/*
 * Shows an information dialog with the title and message settings and always returns true. An
 * empty title falls back to the translated dialog_message_title text.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfShowMessageBlock : WfBlock, IWfBlock
    {
        public WfShowMessageBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            string title = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "title", "");
            string message = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "message", "");
            if (string.IsNullOrEmpty(title))
            {
                title = TranslationManager.Instance.GetTranslation("dialog_message_title");
            }
            // Backslash-n sequences in the message become line breaks; the title is shown as
            // given.
            await Messages.ShowMessage(null, title, message.Replace("\\n", Environment.NewLine));

            return true;
        }
    }
}
