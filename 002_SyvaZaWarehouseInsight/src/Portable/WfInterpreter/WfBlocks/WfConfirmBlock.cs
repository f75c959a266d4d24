/*
 * Shows a confirm dialog whose title and text come from the block, with scan listening paused
 * meanwhile. It stores the dialog's result in the context key dialog_result.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using System;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfConfirmBlock : WfBlock, IWfBlock
    {
        public WfConfirmBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async System.Threading.Tasks.Task<Boolean> Execute()
        {
            App.Logger.Trace("Start WfConfirmBlock");

            try
            {
                // If the block gives no title, the translated dialog_confirm_title text is used.
                String confirmTitle = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "confirmtitle", TranslationManager.Instance.GetTranslation("dialog_confirm_title"));
                String confirmText = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "confirmtext", null);

                // Turned back on in the finally block, so scanning resumes even if the dialog or a
                // value lookup throws.
                _interpreter.Page.SetListenForScans(false);

                DialogResult result = await ConfirmDialog.ShowConfirmDialog(confirmTitle, confirmText);

                // Stored as the enum's integer value in text form, not its name.
                _interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(result).ToString();
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }

            App.Logger.Trace("Stop WfConfirmBlock");
            return true;
        }
    }
}
